/*
 * Recolours a house's sprites from one colour scheme in HouseColorsModel. SetupHouseColor turns
 * the HouseType into an index with GetColorID and stores it in _colorId. It then paints the given
 * floors, the roof and the ground floor, in that order, from the same houseColors entry. Several
 * parts share one scheme colour: roof beams and door frames both take the gate colours, and ivy
 * and leaves all take ivyColor. When no model is assigned, only an error is logged and no sprite
 * is touched.
 */
using System.Collections.Generic;
using UnityEngine;

public class HouseColorView : MonoBehaviour {
  [SerializeField] HouseColorsModel _houseColorsModel;
  [Header("House Objects")]
  [SerializeField] GameObject _normalRoof;
  [SerializeField] GameObject _normalGroundFloor;
  [Header("_Roof_")]
  [SerializeField] SpriteRenderer _roofWall;
  [SerializeField] SpriteRenderer _roofBase;
  [Header("Roof")]
  [SerializeField] SpriteRenderer _roofTilesShadow;
  [SerializeField] SpriteRenderer _roofTiles1;
  [SerializeField] SpriteRenderer _roofTiles2Left;
  [SerializeField] SpriteRenderer _roofTiles_2Right;
  [SerializeField] SpriteRenderer _roofTopTilesHighlights;
  [Header("Tiles")]
  [SerializeField] SpriteRenderer _roofTileLeft;
  [SerializeField] SpriteRenderer _roofTileLeftShadow;
  [SerializeField] SpriteRenderer _roofTileRight;
  [SerializeField] SpriteRenderer _roofTileRightShadow;
  [Header("TopBeams")]
  [SerializeField] SpriteRenderer _beamHighlights;
  [SerializeField] SpriteRenderer _beamLeft;
  [SerializeField] SpriteRenderer _beamLeftLines;
  [SerializeField] SpriteRenderer _beamRightHighilghts;
  [SerializeField] SpriteRenderer _beamRight;
  [SerializeField] SpriteRenderer _beamRightLines;
  [SerializeField] SpriteRenderer _beamWindow;
  [SerializeField] SpriteRenderer _beamCentral;
  [SerializeField] SpriteRenderer _beamCentralLines;
  [SerializeField] SpriteRenderer _beamJunction;
  [SerializeField] SpriteRenderer _beamJunctionHighlight;
  [SerializeField] SpriteRenderer _beamJunction_lines;
  [Header("_GroundFloor_")]
  [Header("pitchedRoof")]
  [SerializeField] SpriteRenderer _pitchRoofBase;
  [SerializeField] SpriteRenderer _pitchRoofTiles;
  [SerializeField] SpriteRenderer _pitch_RoofTiles1;
  [SerializeField] SpriteRenderer _pitchRoofStones;
  [Header("Ivy")]
  [SerializeField] SpriteRenderer _ivyLeft;
  [SerializeField] SpriteRenderer _ivyRight;
  [SerializeField] SpriteRenderer _leafLeft;
  [SerializeField] SpriteRenderer _leafRight;
  [SerializeField] SpriteRenderer _leafRight1;
  [Header("WallGF")]
  [SerializeField] SpriteRenderer _wallGF;
  [SerializeField] SpriteRenderer _steps;
  [Header("Gates")]
  [Header("LeftDoors")]
  [SerializeField] SpriteRenderer _doorLeftClosedLeft;
  [SerializeField] SpriteRenderer _doorRightClosedLeft;
  [SerializeField] SpriteRenderer _doorFrameLeft;
  [SerializeField] SpriteRenderer _doorFrameLeftHighlight;
  [SerializeField] SpriteRenderer _doorFrameLeftLines;
  [Header("CentralDoors")]
  [SerializeField] SpriteRenderer _doorLeftClosedCentral;
  [SerializeField] SpriteRenderer _doorRightClosedCentral;
  [SerializeField] SpriteRenderer _doorFrameCentral;
  [SerializeField] SpriteRenderer _doorFrameCentralHighlight;
  [SerializeField] SpriteRenderer _doorFrameCentralLines;
  [Header("RightDoors")]
  [SerializeField] SpriteRenderer _door1LeftClosedRight;
  [SerializeField] SpriteRenderer _door1RightClosedRight;
  [SerializeField] SpriteRenderer _door2LeftClosedRight;
  [SerializeField] SpriteRenderer _door2RightClosedRight;
  [SerializeField] SpriteRenderer _doorFrameRight;
  [SerializeField] SpriteRenderer _doorFrameRightHighlight;
  [SerializeField] SpriteRenderer _doorFrameRightLines;

  /// <summary>
  /// Index into _houseColorsModel.houseColors, written by GetColorID and read by SetupHouseColor.
  /// houseColors needs an entry at this index, or every Setup method throws.
  /// </summary>
  int _colorId;

  /// <summary>
  /// Each floor in _foors must already have chosen a stone scheme, because HouseFloor.SetColor
  /// paints its current StonesView.
  /// </summary>
  public void SetupHouseColor(List<HouseFloor> _foors, HouseType houseType) {
    // The index is worked out before the null check, so the index warning is logged even when the
    // model is missing.
    GetColorID(houseType);
    if (_houseColorsModel != null) {
      SetupFloorsColor(_colorId, _foors);
      SetupRoofColor(_colorId);
      SetupGroundFloor(_colorId);
    } else {
      Debug.LogError("[HouseColorView] _houseColorsModel is NULL !");
      return;
    }
  }

  /// <summary>
  /// Red maps to 0, Blue to 1, Purple to 2 and Flair to 3. Any other HouseType falls back to 0 and
  /// takes the first scheme. The result goes into the field rather than being returned.
  /// </summary>
  void GetColorID(HouseType houseType) {
    switch (houseType) {
      case HouseType.Red:
        _colorId = 0;
        break;
      case HouseType.Blue:
        _colorId = 1;
        break;
      case HouseType.Purple:
        _colorId = 2;
        break;
      case HouseType.Flair:
        _colorId = 3;
        break;
      default:
        _colorId = 0;
        break;
    }
    Debug.LogWarning("[HouseColorView] _colorId : " + _colorId);
  }

  /// <summary>
  /// Paints the ground floor: pitched roof, ivy, wall and steps, then the three door sets. Each
  /// set's frame, highlight and lines are always painted. The closed door leaves are painted only
  /// when the first leaf of the pair is assigned.
  /// </summary>
  void SetupGroundFloor(int id) {
    // The pitched roof reuses the upper roof's base, tile and stone colours, so both roofs match.
    _pitchRoofBase.color = _houseColorsModel.houseColors[id].roofBaseColor;
    _pitchRoofTiles.color = _houseColorsModel.houseColors[id].roofLightTilesColor;
    _pitch_RoofTiles1.color = _houseColorsModel.houseColors[id].roofDarkTilesColor;
    _pitchRoofStones.color = _houseColorsModel.houseColors[id].roofStonesColor;
    _ivyLeft.color = _houseColorsModel.houseColors[id].ivyColor;
    _ivyRight.color = _houseColorsModel.houseColors[id].ivyColor;
    _leafLeft.color = _houseColorsModel.houseColors[id].ivyColor;
    _leafRight.color = _houseColorsModel.houseColors[id].ivyColor;
    _leafRight1.color = _houseColorsModel.houseColors[id].ivyColor;
    // Uses the same wallColor as the floors and the roof wall, so the walls match on every level.
    _wallGF.color = _houseColorsModel.houseColors[id].wallColor;
    _steps.color = _houseColorsModel.houseColors[id].stepsColor;

    // Only the left leaf is checked. If it is set, the right leaf is written too, so both leaves
    // must be assigned together.
    if (_doorLeftClosedLeft != null) {
      _doorLeftClosedLeft.color = _houseColorsModel.houseColors[id].gatesColor;
      _doorRightClosedLeft.color = _houseColorsModel.houseColors[id].gatesColor;
    }
    _doorFrameLeft.color = _houseColorsModel.houseColors[id].gatesColor;
    _doorFrameLeftHighlight.color = _houseColorsModel.houseColors[id].gatesHighlightColor;
    _doorFrameLeftLines.color = _houseColorsModel.houseColors[id].gatesLinesColor;

    if (_doorLeftClosedCentral != null) {
      _doorLeftClosedCentral.color = _houseColorsModel.houseColors[id].gatesColor;
      _doorRightClosedCentral.color = _houseColorsModel.houseColors[id].gatesColor;
    }
    _doorFrameCentral.color = _houseColorsModel.houseColors[id].gatesColor;
    _doorFrameCentralHighlight.color = _houseColorsModel.houseColors[id].gatesHighlightColor;
    _doorFrameCentralLines.color = _houseColorsModel.houseColors[id].gatesLinesColor;

    // The right door set has two leaf pairs, and each pair is checked on its own.
    if (_door1LeftClosedRight != null) {
      _door1LeftClosedRight.color = _houseColorsModel.houseColors[id].gatesColor;
      _door1RightClosedRight.color = _houseColorsModel.houseColors[id].gatesColor;
    }
    if (_door2LeftClosedRight != null) {
      _door2LeftClosedRight.color = _houseColorsModel.houseColors[id].gatesColor;
      _door2RightClosedRight.color = _houseColorsModel.houseColors[id].gatesColor;
    }
    _doorFrameRight.color = _houseColorsModel.houseColors[id].gatesColor;
    _doorFrameRightHighlight.color = _houseColorsModel.houseColors[id].gatesHighlightColor;
    _doorFrameRightLines.color = _houseColorsModel.houseColors[id].gatesLinesColor;

  }

  /// <summary>
  /// Walls, base, tiles and stones use the scheme's roof entries. The beams reuse gatesColor,
  /// gatesHighlightColor and gatesLinesColor so they match the door frames, and the window takes
  /// roofWindowGlassColor.
  /// </summary>
  void SetupRoofColor(int id) {
    _roofWall.color = _houseColorsModel.houseColors[id].wallColor;
    _roofBase.color = _houseColorsModel.houseColors[id].roofBaseColor;
    _roofTilesShadow.color = _houseColorsModel.houseColors[id].roofShadowColor;
    _roofTiles1.color = _houseColorsModel.houseColors[id].roofLightTilesColor;
    _roofTiles2Left.color = _houseColorsModel.houseColors[id].roofDarkTilesColor;
    _roofTiles_2Right.color = _houseColorsModel.houseColors[id].roofDarkTilesColor;
    // Set to white for every scheme, which leaves the highlight sprite's own colours unchanged.
    _roofTopTilesHighlights.color = Color.white;
    // Roof stone tiles use roofStonesColor, not the floors' stonesColor.
    _roofTileLeft.color = _houseColorsModel.houseColors[id].roofStonesColor;
    _roofTileLeftShadow.color = _houseColorsModel.houseColors[id].roofShadowColor;
    _roofTileRight.color = _houseColorsModel.houseColors[id].roofStonesColor;
    _roofTileRightShadow.color = _houseColorsModel.houseColors[id].roofShadowColor;
    _beamHighlights.color = _houseColorsModel.houseColors[id].gatesHighlightColor;
    _beamLeft.color = _houseColorsModel.houseColors[id].gatesColor;
    _beamLeftLines.color = _houseColorsModel.houseColors[id].gatesLinesColor;
    _beamRightHighilghts.color = _houseColorsModel.houseColors[id].gatesHighlightColor;
    _beamRight.color = _houseColorsModel.houseColors[id].gatesColor;
    _beamRightLines.color = _houseColorsModel.houseColors[id].gatesLinesColor;
    _beamWindow.color = _houseColorsModel.houseColors[id].roofWindowGlassColor;
    _beamCentral.color = _houseColorsModel.houseColors[id].gatesColor;
    _beamCentralLines.color = _houseColorsModel.houseColors[id].gatesLinesColor;
    _beamJunction.color = _houseColorsModel.houseColors[id].gatesColor;
    _beamJunctionHighlight.color = _houseColorsModel.houseColors[id].gatesHighlightColor;
    _beamJunction_lines.color = _houseColorsModel.houseColors[id].gatesLinesColor;
  }

  /// <summary>
  /// Every floor gets the scheme's wallColor for its wall and stonesColor for its stones. An empty
  /// list paints nothing.
  /// </summary>
  void SetupFloorsColor(int id, List<HouseFloor> _foors) {
    for (int i = 0; i < _foors.Count; i++) {
      _foors[i].SetColor(_houseColorsModel.houseColors[id].wallColor, _houseColorsModel.houseColors[id].stonesColor);
    }
  }
}
