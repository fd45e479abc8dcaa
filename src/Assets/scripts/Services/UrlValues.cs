// The addresses of the game's servers and web pages
public static class UrlValues
{
    // Server time, read as a date text (DateTimeService)
    public const string DATE_ENDPOINT = "https://game-api.example/date";

    // Redemption API : "{0}/redemptions/{code}" (times a code was redeemed), "{0}/moshling/redeem/{code}" (a code redeemed) (RedemptionService)
    public const string REDEMPTION_ENDPOINT = "https://game-api.example";

    // What a moshling code gives : {0} = code (FriendlyInfoService, ShapeCodeRedeemer)
    public const string MOSHLING_GET_URL = REDEMPTION_ENDPOINT + "/moshling/{0}";

    // A new custom moshling registered (POST {"customMoshling":{..}}), answered with the unique code it is kept under (CodeGenerator)
    public const string MOSHLING_REGISTER_URL = REDEMPTION_ENDPOINT + "/moshling/register";

    // Downloadable asset bundles : {0} = app version, {1} = platform (android/ios), {2} = bundle name
    public const string MOSHLINGS_ASSET_BUNDLE_URL = "https://moshling-bundles.example/{0}/{1}/{2}";

    // Minigame files : {0} = app version, {1} = minigame folder ("egghunt/"), followed by the file name
    public const string MINI_GAMES_URL = "https://minigame-assets.example/{0}/{1}";

    // Mails : the "moshimail.json" feed and the images it names
    public const string MOSHIMAILS = "https://moshimail.example/";

    // The images the cloud config names ("external-images": banners, promos), kept beside the mail images
    public const string EXTERNAL_IMAGES = MOSHIMAILS;

    // Videos, followed by the video file name
    public const string VIDEOS = "https://videos.example/";

    // Save files for SaveImporter : {0} = save name
    public const string SAVE_URL = "https://save-files.example/{0}";

    // Where the art submitted to the Googenheim is uploaded, followed by its path ("googenheim2/new/<file>");
    // the gallery is read from the same place (GoogenheimModel.galleryImgBaseUrl)
    public const string GALLERY_UPLOAD_URL = "https://gallery-assets.example/";

    // Web pages opened in the browser
    public const string TERMS_AND_CONDITIONS = "https://legal.example/terms";
    public const string PRIVACY_POLICY = "https://legal.example/privacy";
    public const string FAQ = "https://help.example/faq";
    // The toy of a moshling from a trading card : {0} = its code, {1} = its type (from 0), {2} = its colour map
    public const string TOYS_WEBSITE = "https://toys.example/{0}?type={1}&colour={2}";
}
