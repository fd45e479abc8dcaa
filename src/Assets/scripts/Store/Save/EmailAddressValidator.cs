/*
 * Accepts word-character local parts with dots or hyphens, one domain label, then dotted suffixes
 * of two-plus characters.
 */
using System.Text.RegularExpressions;

public class EmailAddressValidator
{
	private Regex _emailRegex;

	public EmailAddressValidator()
	{
		_emailRegex = new Regex("^([\\w\\.\\-]+)@([\\w\\-]+)((\\.(\\w){2,})+)$", RegexOptions.IgnoreCase);
	}

	public bool IsValid(string emailAddress)
	{
		return _emailRegex.Match(emailAddress).Success;
	}
}
