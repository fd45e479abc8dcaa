/*
 * Declares enums shared across the game. They name keys for versioned data sets, treasure chest
 * kinds, code redemption results, room lock and save backup states, shops and shop sort orders,
 * treehouse rooms and puzzle render styles. None of them holds logic.
 */
using UnityEngine;

public enum VersionID
{
    cloud,
    codes,
    shopTypeItems,
    decorations,
    food,
    ingredients,
    spoons,
    homeUpgrades,
    toys,
    furniture,
    externalShop,
    forceUpdate,
    androidUnityVideoPlayer,
    androidRenderTexture,
    iosUnityVideoPlayer,
    iosRenderTexture,
    gdprActivated
}

/// <summary>
/// The values are numbered from 1, so a field left at the default 0 matches no named chest.
/// </summary>
public enum TreasureChestType
{
    WOOD = 1,
    BRONZE = 2,
    SILVER = 3,
    GOLD = 4,
    DIAMOND = 5,
    ASDA = 6,
    ENTERTAINER = 7,
    TESCO = 8,
    SMYTHS = 9,
    ARGOS = 10,
    AGENT = 11,
}

/// <summary>
/// SERVICE_ERROR is 0, so a RedemptionStatus that was never set reads as a service error.
/// </summary>
public enum RedemptionStatus
{
    SERVICE_ERROR = 0,
    SUCCESS = 1,
    ALREADY_REDEEMED_CODE = 2,
    ALREADY_REDEEMED_BY_PLAYER = 3,
    ALREADY_REDEEMED_BY_OTHER = 4,
    ALREADY_REDEEMED_MOSHLING = 5,
    INVALID_CODE_CORRECT_FORMAT = 6,
    INVALID_CODE_INCORRECT_FORMAT = 7,
}

public enum RoomLockStatus
{
    MOSHLINGS,
    OPEN
}

public enum SaveBackupStatus
{
    DISABLED,
    ENABLED,
    PENDING_VERIFICATION
}

public enum ShopID
{
    GROSSERY,
    DIY
}

public enum ShopSortType
{
    NONE,
    PRICE,
    ID_AND_PRICE
}

public enum TreehouseRoomType
{
    NONE,
    ENTRANCE_HALL,
    KITCHEN,
    UPPER_ROOM,
    GIFT_ROOM
}

public enum PuzzleRenderType
{
    IMAGE,
    TEXT,
    COLOURED_WORDS,
    PATH_TO_CORNER,
    MATH_COMBO,
    COUNT_EYES,
    ADJACENT_COLORS,
    HALLOWEEN,
};
