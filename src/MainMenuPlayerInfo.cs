/*
 * Supplies the menu's player name and color choices. OnEnable rebuilds a color list from the
 * PlayerColors asset and marks the entry at GameOptions.playerColorIndex. OnColorSelected moves
 * that mark and writes the new index back to GameOptions.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
  public class MainMenuPlayerInfo : MonoBehaviour
  {

    public List<PlayerColorInfo> playerColors
    {
      get { return _playerColors; }
    }

    public Color playerColor
    {
      get
      {
        // A stored index past the end of the list (for example 8 with 6 colors) falls back to
        // white.
        if ( GameOptions.playerColorIndex >= playerColors.Count )
        {
          return Color.white;
        }
        return playerColors[ GameOptions.playerColorIndex ].color;
      }
    }

    public string playerName
    {
      get { return GameOptions.playerName; }
      set { GameOptions.playerName = value; }
    }

    private const string COLOR_NAME = "PlayerColors";

    private List<PlayerColorInfo> _playerColors = new List<PlayerColorInfo>();
    private PlayerColorInfo _selectedColor;

    private void OnEnable()
    {
      playerColors.Clear();
      var colors = GameData.instance.GetAsset<PlayerColors>( COLOR_NAME ).colors;

      for ( var i = 0; i < colors.Length; i++ )
      {
        playerColors.Add( new PlayerColorInfo { color = colors[ i ], isSelected = ( i == GameOptions.playerColorIndex ) } );
      }
      // Null when the stored index matches no entry.
      _selectedColor = playerColors.Find( pc => pc.isSelected );
    }

    public void OnColorSelected( PlayerColorInfo colorInfo )
    {
      if ( _selectedColor != null )
      {
        _selectedColor.isSelected = false;
      }
      _selectedColor = colorInfo;
      // Selecting null only clears the mark; the stored index is left unchanged.
      if ( _selectedColor != null )
      {
        GameOptions.playerColorIndex = playerColors.IndexOf( colorInfo );
        _selectedColor.isSelected = true;
      }
    }

    public class PlayerColorInfo
    {
      public Color color;
      public bool isSelected;
    }

  }
}
