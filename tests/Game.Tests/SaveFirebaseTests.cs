using Xunit;

public class SaveFirebaseTests
{
    [Theory]
    [InlineData("player.one@mail.co.uk", true)]
    [InlineData("player one@mail.com", false)]
    [InlineData("player@mail.comics", false)]
    public void EmailAddressValidatorAcceptsOnlyAddressesTheRegisterFormTakes(string address, bool valid)
    {
        Assert.Equal(valid, new EmailAddressValidator().IsValid(address));
    }
}
