/*
 * Orders ListView items by the text of one subitem column. Compare reads that column from both
 * items and places items lacking the column or holding empty text first. It compares the remaining
 * texts as strings, integers, decimals, percentages or time spans according to the chosen data
 * type, then flips the sign for descending order. SetColumn changes the column and type between
 * sorts and toggles the direction when the same column is chosen again.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace Taldanor
{
  /// <summary>
  /// ListViewItemの比較クラス
  /// </summary>
  class ListViewItemComparer : IComparer
  {
    private int column;
    private DataType dataType;
    private SortOrder sortOrder = SortOrder.Ascending;

    /// <summary>
    /// ListViewItemの比較クラス
    /// </summary>
    /// <param name="column">インデックス</param>
    /// <param name="sortOrder">ソート方向</param>
    /// <param name="dataType">データタイプ</param>
    public ListViewItemComparer( int column, SortOrder sortOrder, DataType dataType )
    {
      this.column = column;
      this.sortOrder = sortOrder;
      this.dataType = dataType;
    }

    /// <summary>
    /// 列と型をセットする
    /// </summary>
    /// <param name="index">インデックス</param>
    /// <param name="dataType">データタイプ</param>
    public void SetColumn( int index, DataType dataType )
    {
      // Choosing the current column again reverses the order; a different column keeps the current
      // direction.
      if ( this.column == index )
      {
        this.sortOrder = ( this.sortOrder == SortOrder.Ascending ) ? SortOrder.Descending : SortOrder.Ascending;
      }
      else
      {
        this.column = index;
      }
      this.dataType = dataType;
    }


    /// <summary>
    /// 比較
    /// </summary>
    /// <param name="x">X</param>
    /// <param name="y">Y</param>
    /// <returns>比較結果</returns>
    public int Compare( object x, object y )
    {
      ListViewItem.ListViewSubItemCollection alistSubItems =
        ( ( ListViewItem )x ).SubItems;
      ListViewItem.ListViewSubItemCollection blistSubItems =
        ( ( ListViewItem )y ).SubItems;
      int result = 0;
      // Subitem 0 holds the item's own text, so column n exists only when Count is above n.
      bool aLackColumn = alistSubItems.Count <= this.column;
      bool bLackColumn = blistSubItems.Count <= this.column;
      if ( aLackColumn && bLackColumn )
      {
        result = 0;
      }
      else if ( aLackColumn )
      {
        // Missing columns, and below them empty texts, rank lowest, so they come first in
        // ascending order and last once the sign is flipped for descending.
        result = -1;
      }
      else if ( bLackColumn )
      {
        result = 1;
      }
      else
      {
        string aText = alistSubItems[this.column].Text;
        string bText = blistSubItems[this.column].Text;
        bool aEmpty = aText == string.Empty;
        bool bEmpty = bText == string.Empty;
        if ( aEmpty && bEmpty )
        {
          result = 0;
        }
        else if ( aEmpty )
        {
          result = -1;
        }
        else if ( bEmpty )
        {
          result = 1;
        }
        else
        {
          switch ( this.dataType )
          {
            case DataType.String:
              // Culture-aware and case-insensitive, so "apple" and "Apple" compare equal.
              result = String.Compare( aText, bText, StringComparison.CurrentCultureIgnoreCase );
              break;
            case DataType.Int:
              // Parsing uses the current culture and throws if a text does not fit the chosen
              // type, so the data type must match what the column holds.
              result = int.Parse( aText ).CompareTo( int.Parse( bText ) );
              break;
            case DataType.Double:
              result = double.Parse( aText ).CompareTo( double.Parse( bText ) );
              break;
            case DataType.Percent:
              // Only trailing percent signs are removed, so "12.5%" compares as 12.5.
              aText = aText.TrimEnd( new char[] { '%' } );
              bText = bText.TrimEnd( new char[] { '%' } );
              result = double.Parse( aText ).CompareTo( double.Parse( bText ) );
              break;
            case DataType.TimeSpan:
              result = TimeSpan.Parse( aText ).CompareTo( TimeSpan.Parse( bText ) );
              break;
            // An unlisted type leaves the result at 0, treating the texts as equal.
            default:
              break;
          }
        }
      }
      return ( this.sortOrder == SortOrder.Ascending ) ? result : -result;
    }

    /// <summary>
    /// データ型
    /// </summary>
    public enum DataType : int
    {
      /// <summary>
      /// Selects how Compare parses the column text.
      /// </summary>
      String = 0,
      Int = 1,
      Double = 2,
      Percent = 3,
      TimeSpan = 4,
    }
  }
}
