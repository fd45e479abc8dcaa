/*
 * Serializable record for one mail entry: header text, image names, optional video, web and deep
 * link targets, flags for what the mail shows or does, read state, and a list of named filters.
 */
using System.Collections.Generic;
using System;

[Serializable]
public class MoshiMailData
{
    public string headerTitle;
    public string mainImageName;
    public string iconImageName;
    public string videoName;
    public string webLink;
    public string deepLink;
    public bool showButton;
    public string customButtonLabel;
    public List<MoshiMailFilter> filters;
    public bool hasVideo;
    public bool hasWebLink;
    public bool hasDeepLink;
    public bool isLoadArea;
    public bool isShowPopUp;
    public bool isGift;
    public string deepLinkTarget;
    public bool isRead;
    public string mailCheckSum;
}

[Serializable]
public class MoshiMailFilter
{
    public string name;
    public string[] content;
}
