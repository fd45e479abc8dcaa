/*
 * Builds a mailto URL whose subject and body parts are each escaped with AppUtils.EscapeString,
 * then hands it to Application.OpenURL so the device's mail app composes the message.
 */
using UnityEngine;

// Opens the player's mail app on an email to customer services, holding the device details and the player's save data
public static class CustomerServiceMail
{
    private const string CUSTOMER_SERVICE_EMAIL = "support@game-help.example";

    public static void SendEmail()
    {
        Debug.Log("[CustomerServiceMail] SendEmail");

        // The save data goes in serialised and encrypted, after the "don't delete" header, so
        // support can read it back from the mail.
        var saveData = PersistanceSystem.SerializeSaveDataAsJSONAndEncrypt();
        var subject = AppUtils.EscapeString("MM: Customer support");
        var body = AppUtils.EscapeString("Please provide details of the problem : \r\n\n\n");
        var systemInfo = AppUtils.EscapeString(
            $"\r\n\r\n\r\n\r\nApp version: {Application.version} \n Operating system: {SystemInfo.operatingSystem} \n Device model: {SystemInfo.deviceModel} \n Device type: {SystemInfo.deviceType} \n");
        var saveDataHeader = AppUtils.EscapeString("\r\n\rGame info (DON'T DELETE) :\r\n");

        // The body is sent in this order: the prompt for the player, blank space, the app and
        // device details, then the header and the save data.
        Application.OpenURL("mailto:" + CUSTOMER_SERVICE_EMAIL + "?subject=" + subject + "&body=" + body + systemInfo + saveDataHeader +
                            AppUtils.EscapeString(saveData));
    }
}
