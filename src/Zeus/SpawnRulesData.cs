/*
 * Declares a two-sided board's fixed grid layout as static data, set up once when the type is
 * first initialized; nothing in this file changes it afterwards. A plain GridRect marks a block of
 * cells, and a CorrectionArea pairs such a block with a flat Map holding one CorrectionDirection
 * per cell, so each Map's length must equal the inclusive width times the inclusive height of its
 * Bounds. The class has no methods and no instance state, so there is no call order to keep.
 * Because readonly only fixes each field's reference, the Map arrays can still be written, and
 * every reader shares the same arrays.
 */
using UnityEngine;
using Zeus.Simulation;

namespace Zeus
{
	/// <summary>
	/// Holds only static map data: the playing field, each side's area, the bridges, the end zones
	/// and the correction areas. The fields are protected, except PlayingField and
	/// PlayingFieldFineGridCellWidth, so the rules that read them live in derived classes.
	/// </summary>
	public class SpawnRulesData
	{
		/// <summary>
		/// The rules a spawn can follow. None is 0, so a field of this type that is never set reads
		/// as None rather than as any real rule.
		/// </summary>
		public enum PlacementType
		{
			/// <summary>
			/// Because this member is pinned to 0, the members after it take 1, 2 and 3 in the
			/// order written. Inserting a member in the middle, or reordering them, renumbers every
			/// later member. That matters for any code that stores or compares these values as
			/// numbers rather than by name.
			/// </summary>
			None = 0,
			/// <summary>
			/// This member has the value 1. It is a separate value from SpawnAnywhere, which is 3,
			/// so a comparison against one of them never matches the other.
			/// </summary>
			Anywhere,
			/// <summary>
			/// This member has the value 2, from its position directly after Anywhere.
			/// </summary>
			SpawnInTerritory,
			/// <summary>
			/// This member has the value 3 and is the last member. A cast from any integer above 3,
			/// or below 0, still compiles but yields a value that matches no named member here.
			/// </summary>
			SpawnAnywhere,
		}

		/// <summary>
		/// Unlike the height below, the width is public, so code outside the class hierarchy can
		/// depend on it. Changing it affects those callers as well as derived classes.
		/// </summary>
		public const int PlayingFieldFineGridCellWidth = 25;
		/// <summary>
		/// Unlike the public width, this height is protected, so only this class and its derived
		/// classes can read it, and changing it cannot break outside callers. Both cell sizes are
		/// const values, copied into each use at compile time. Neither is derived from
		/// PlayingField's 32 columns and 24 rows, so changing the field's bounds leaves both sizes
		/// as they are. The width-to-height ratio is 25 to 20, which is 5 to 4.
		/// </summary>
		protected const int PlayingFieldFineGridCellHeight = 20;

		// BEWARE! The arrays in CorrectionArea instances must be specified column by column, beginning from the left one.

		#region Castle areas

		protected static readonly CorrectionArea Castle1CorrectionArea = new CorrectionArea
		{
			Map = new CorrectionArea.CorrectionDirection[]
			{
				CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.None      , CorrectionArea.CorrectionDirection.None  ,
				CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right     , CorrectionArea.CorrectionDirection.None  ,
				CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right     , CorrectionArea.CorrectionDirection.Right ,
				CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right     , CorrectionArea.CorrectionDirection.Right ,
				CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right     , CorrectionArea.CorrectionDirection.None  ,
				CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.None      , CorrectionArea.CorrectionDirection.None  ,
			},
			Bounds = new GridRect
			{
				Left   = 4,
				Bottom = 9,
				Right  = 6,
				Top    = 14,
			}
		};

		/// <summary>
		/// The bounds span 4 columns (4 to 7) and 5 rows (13 to 17), so the map needs exactly 20
		/// entries. The line breaks do not follow the grid: they hold 3, 3, 3, 3, 3, 2 and 3
		/// entries. Only the order and the total count matter.
		/// </summary>
		protected static readonly CorrectionArea Castle1TopCorrectionArea = new CorrectionArea
		{
			Map = new CorrectionArea.CorrectionDirection[]
			{
				                                         CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None , CorrectionArea.CorrectionDirection.Right ,
				CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None , CorrectionArea.CorrectionDirection.Right ,
				CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.Up ,
				CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right , CorrectionArea.CorrectionDirection.None ,
				CorrectionArea.CorrectionDirection.Up   , CorrectionArea.CorrectionDirection.Up    , CorrectionArea.CorrectionDirection.Right ,
				CorrectionArea.CorrectionDirection.Right,  CorrectionArea.CorrectionDirection.None,
				CorrectionArea.CorrectionDirection.None,   CorrectionArea.CorrectionDirection.Up    , CorrectionArea.CorrectionDirection.Right    
			},
			Bounds = new GridRect
			{
				Left   = 4,
				Bottom = 13,
				Right  = 7,
				Top    = 17,
			}
		};

		/// <summary>
		/// The bounds span 4 columns (4 to 7) and 5 rows (6 to 10), so the map needs 20 entries.
		/// Rows 9 and 10 overlap Castle1CorrectionArea, and rows 13 and 14 of the top area overlap
		/// it too. The same cell can therefore appear in more than one castle map.
		/// </summary>
		protected static readonly CorrectionArea Castle1BottomCorrectionArea = new CorrectionArea
		{
			Map = new CorrectionArea.CorrectionDirection[]
			{
				CorrectionArea.CorrectionDirection.None , CorrectionArea.CorrectionDirection.None , CorrectionArea.CorrectionDirection.Down ,
				CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Down , CorrectionArea.CorrectionDirection.Down ,
				CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Down ,
				CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.None ,
				CorrectionArea.CorrectionDirection.None , CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
				CorrectionArea.CorrectionDirection.None , CorrectionArea.CorrectionDirection.None , CorrectionArea.CorrectionDirection.None ,
				CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.None 
			},
			Bounds = new GridRect
			{
				Left   = 4,
				Bottom = 6,
				Right  = 7,
				Top    = 10,
			}
		};	

		/// <summary>
		/// This mirrors Castle1CorrectionArea across the field: column x on one side matches column
		/// 39 - x on the other, so 4 to 6 becomes 33 to 35. Right becomes Left. There are 3 by 6 =
		/// 18 entries.
		/// </summary>
		protected static readonly CorrectionArea Castle2CorrectionArea = new CorrectionArea
		{
			Map = new CorrectionArea.CorrectionDirection[]
			{
				CorrectionArea.CorrectionDirection.None , CorrectionArea.CorrectionDirection.None      , CorrectionArea.CorrectionDirection.Left ,
				CorrectionArea.CorrectionDirection.None  , CorrectionArea.CorrectionDirection.Left     , CorrectionArea.CorrectionDirection.Left ,
				CorrectionArea.CorrectionDirection.Left   , CorrectionArea.CorrectionDirection.Left     , CorrectionArea.CorrectionDirection.Left ,
				CorrectionArea.CorrectionDirection.Left  , CorrectionArea.CorrectionDirection.Left     , CorrectionArea.CorrectionDirection.Left ,
				CorrectionArea.CorrectionDirection.None  , CorrectionArea.CorrectionDirection.Left     , CorrectionArea.CorrectionDirection.Left ,
				CorrectionArea.CorrectionDirection.None  , CorrectionArea.CorrectionDirection.None     , CorrectionArea.CorrectionDirection.Left
			},
			Bounds = new GridRect
			{
				Left   = 33,
				Bottom = 9,
				Right  = 35,
				Top    = 14,
			}
		};

		/// <summary>
		/// This mirrors Castle1TopCorrectionArea, with columns 4 to 7 becoming 32 to 35. It needs 4
		/// by 5 = 20 entries. Edit both sides together to keep the two players even.
		/// </summary>
		protected static readonly CorrectionArea Castle2TopCorrectionArea = new CorrectionArea
		{
			Map = new CorrectionArea.CorrectionDirection[]
			{
				                                         CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.Left , CorrectionArea.CorrectionDirection.None ,
				CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None , CorrectionArea.CorrectionDirection.Left ,
				CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None ,
				CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left , CorrectionArea.CorrectionDirection.Up ,
				CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left , CorrectionArea.CorrectionDirection.Up ,
				CorrectionArea.CorrectionDirection.Up  , CorrectionArea.CorrectionDirection.Left , CorrectionArea.CorrectionDirection.Up ,
				CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None
			},
			Bounds = new GridRect
			{
				Left   = 32,
				Bottom = 13,
				Right  = 35,
				Top    = 17,
			}
		};

		/// <summary>
		/// This mirrors Castle1BottomCorrectionArea, with columns 32 to 35 and rows 6 to 10. It
		/// needs 4 by 5 = 20 entries.
		/// </summary>
		protected static readonly CorrectionArea Castle2BottomCorrectionArea = new CorrectionArea
		{
			Map = new CorrectionArea.CorrectionDirection[]
			{
				CorrectionArea.CorrectionDirection.Left , CorrectionArea.CorrectionDirection.Down , CorrectionArea.CorrectionDirection.None ,
				CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.Left , CorrectionArea.CorrectionDirection.Left ,
				CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down , CorrectionArea.CorrectionDirection.None ,
				CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left     , CorrectionArea.CorrectionDirection.Down ,
				CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.Left     , CorrectionArea.CorrectionDirection.Left ,
				CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None      , CorrectionArea.CorrectionDirection.Left ,
				CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None 
			},
			Bounds = new GridRect
			{
				Left   = 32,
				Bottom = 6,
				Right  = 35,
				Top    = 10,
			}
		};	

		#endregion

		#region Non castle areas

		/// <summary>
		/// All bounds are inclusive on both edges. That gives 32 columns (4 to 35) and 24 rows (0
		/// to 23). Every other rectangle in this class lies inside these limits.
		/// </summary>
		public static readonly GridRect PlayingField = new GridRect
		{
			Left   = 4,
			Bottom = 0,
			Right  = 35,
			Top    = 23
		};

		/// <summary>
		/// Columns 4 to 17. The four columns 18 to 21 between the two player areas hold no player
		/// area. They are split into the bridges and the gap regions.
		/// </summary>
		protected static readonly GridRect Player1Area = new GridRect
		{
			Left   = 4,
			Bottom = 0,
			Right  = 17,
			Top    = 23
		};

		/// <summary>
		/// Columns 22 to 35 mirror Player1Area under x to 39 - x.
		/// </summary>
		protected static readonly GridRect Player2Area = new GridRect
		{
			Left   = 22,
			Bottom = 0,
			Right  = 35,
			Top    = 23
		};

		/// <summary>
		/// Rows 18 and 19 of the middle columns 18 to 21. Together with BottomBridge and the three
		/// gap regions, these rows tile the middle columns from row 0 to row 23 with no overlap:
		/// gap 0-3, bridge 4-5, gap 6-17, bridge 18-19, gap 20-23.
		/// </summary>
		protected static readonly GridRect TopBridge = new GridRect
		{
			Left   = 18,
			Bottom = 18,
			Right  = 21,
			Top    = 19,
		};

		/// <summary>
		/// Rows 4 and 5 of the middle columns. The lower tower areas use the same rows, so the
		/// tower and the bridge line up in one lane.
		/// </summary>
		protected static readonly GridRect BottomBridge = new GridRect
		{
			Left   = 18,
			Bottom = 4,
			Right  = 21,
			Top    = 5,
		};

		/// <summary>
		/// A 2 by 2 area (columns 12 and 13, rows 18 and 19), so the map needs exactly 4 entries.
		/// It sits in the same rows as TopBridge.
		/// </summary>
		protected static readonly CorrectionArea Player1UpperTowerArea = new CorrectionArea
		{
			Map = new CorrectionArea.CorrectionDirection[]
			{
				CorrectionArea.CorrectionDirection.Down  , CorrectionArea.CorrectionDirection.Right ,
				CorrectionArea.CorrectionDirection.Up    , CorrectionArea.CorrectionDirection.Right,
			},

			Bounds = new GridRect
			{
				Left   = 12,
				Bottom = 18,
				Right  = 13,
				Top    = 19,
			}
		};

		/// <summary>
		/// The same map as the upper tower, moved down to the BottomBridge rows 4 and 5.
		/// </summary>
		protected static readonly CorrectionArea Player1LowerTowerArea = new CorrectionArea
		{
			Map = new CorrectionArea.CorrectionDirection[]
			{
				CorrectionArea.CorrectionDirection.Down  , CorrectionArea.CorrectionDirection.Right ,
				CorrectionArea.CorrectionDirection.Up    , CorrectionArea.CorrectionDirection.Right,
			},

			Bounds = new GridRect
			{
				Left   = 12,
				Bottom = 4,
				Right  = 13,
				Top    = 5,
			}
		};

		/// <summary>
		/// Columns 26 and 27 mirror 12 and 13 under x to 39 - x. The directions differ from the
		/// Player1 maps by more than a swap of Left and Right, so do not copy one to the other when
		/// editing.
		/// </summary>
		protected static readonly CorrectionArea Player2UpperTowerArea = new CorrectionArea
		{
			Map = new CorrectionArea.CorrectionDirection[]
			{
				CorrectionArea.CorrectionDirection.Left  , CorrectionArea.CorrectionDirection.Down ,
				CorrectionArea.CorrectionDirection.Left  , CorrectionArea.CorrectionDirection.Up,
			},

			Bounds = new GridRect
			{
				Left   = 26,
				Bottom = 18,
				Right  = 27,
				Top    = 19,
			}
		};

		/// <summary>
		/// The same map as Player2UpperTowerArea, moved down to rows 4 and 5.
		/// </summary>
		protected static readonly CorrectionArea Player2LowerTowerArea = new CorrectionArea
		{
			Map = new CorrectionArea.CorrectionDirection[]
			{
				CorrectionArea.CorrectionDirection.Left  , CorrectionArea.CorrectionDirection.Down ,
				CorrectionArea.CorrectionDirection.Left  , CorrectionArea.CorrectionDirection.Up,
			},

			Bounds = new GridRect
			{
				Left   = 26,
				Bottom = 4,
				Right  = 27,
				Top    = 5,
			}
		};

		/// <summary>
		/// Columns 18 to 27 cover the middle columns and the opponent's side up to its tower
		/// column, 27. Player2EndZone starts at column 28, right after it. There are 10 by 12 = 120
		/// entries, one listed line for each group of ten.
		/// </summary>
		protected static readonly CorrectionArea Player1GainedTerritoryUpper = new CorrectionArea
		{
			Map = new CorrectionArea.CorrectionDirection[]
			{
				CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down,
				CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down,
				CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down,
				CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down,
				CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down,
				CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down,
				CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down,
				CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down,
				CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Down,
				CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left,
				CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left,
				CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left,
			},

			Bounds = new GridRect
			{
				Left   = 18,
				Bottom = 12,
				Right  = 27,
				Top    = 23,
			}
		};

		/// <summary>
		/// Rows 0 to 11 sit directly below the upper part, whose rows are 12 to 23, with no shared
		/// row. The map again needs 120 entries.
		/// </summary>
		protected static readonly CorrectionArea Player1GainedTerritoryLower = new CorrectionArea
		{
			Map = new CorrectionArea.CorrectionDirection[]
			{
				CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left,
				CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left,
				CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left,
				CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Up,
				CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up,
				CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up,
				CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up,
				CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up,
				CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up,
				CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up,
				CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up,
				CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up,
			},

			Bounds = new GridRect
			{
				Left   = 18,
				Bottom = 0,
				Right  = 27,
				Top    = 11,
			}
		};

		/// <summary>
		/// Columns 12 to 21 mirror 18 to 27 under x to 39 - x. This area stops at Player1EndZone,
		/// which ends at column 11. It needs 120 entries.
		/// </summary>
		protected static readonly CorrectionArea Player2GainedTerritoryUpper = new CorrectionArea
		{
			Map = new CorrectionArea.CorrectionDirection[]
			{
				CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None,
				CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None,
				CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None,
				CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None,
				CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
				CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
				CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
				CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
				CorrectionArea.CorrectionDirection.Down, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
				CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
				CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
				CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
			},

			Bounds = new GridRect
			{
				Left   = 12,
				Bottom = 12,
				Right  = 21,
				Top    = 23,
			}
		};

		/// <summary>
		/// The lower counterpart covers rows 0 to 11 and needs 120 entries.
		/// </summary>
		protected static readonly CorrectionArea Player2GainedTerritoryLower = new CorrectionArea
		{
			Map = new CorrectionArea.CorrectionDirection[]
			{
				CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
				CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
				CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
				CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
				CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
				CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
				CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
				CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
				CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None,
				CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None,
				CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None,
				CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.Up, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None, CorrectionArea.CorrectionDirection.None,
			},

			Bounds = new GridRect
			{
				Left   = 12,
				Bottom = 0,
				Right  = 21,
				Top    = 11,
			}
		};

		/// <summary>
		/// Columns 4 to 11, across the full height. Column 12, the first tower column, lies outside
		/// it. It is also the first column of Player2GainedTerritoryUpper and
		/// Player2GainedTerritoryLower.
		/// </summary>
		protected static readonly GridRect Player1EndZone = new GridRect
		{
			Left   = 4,
			Bottom = 0,
			Right  = 11,
			Top    = 23
		};

		/// <summary>
		/// Columns 28 to 35 mirror 4 to 11 under x to 39 - x.
		/// </summary>
		protected static readonly GridRect Player2EndZone = new GridRect
		{
			Left   = 28,
			Bottom = 0,
			Right  = 35,
			Top    = 23
		};

		#endregion

		#region Gap regions

		/// <summary>
		/// The three areas cover the middle columns 18 to 21 outside both bridges. Each map needs
		/// width times height entries: 4 by 4 = 16, 4 by 12 = 48 and 4 by 4 = 16.
		/// </summary>
		protected static readonly CorrectionArea[] GapRegions = new CorrectionArea[]
		{
			// Below bottom bridge
			new CorrectionArea
			{
				// The rows here are 0 to 3, the rows below BottomBridge, which starts at row 4.
				Map = new CorrectionArea.CorrectionDirection[]
				{
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left , CorrectionArea.CorrectionDirection.Right , CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left , CorrectionArea.CorrectionDirection.Right , CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left    , CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Up      , CorrectionArea.CorrectionDirection.Up   , CorrectionArea.CorrectionDirection.Right
				},

				Bounds = new GridRect
				{
					Left   = 18,
					Bottom = 0,
					Right  = 21,
					Top    = 3
				}
			},

			// Center
			new CorrectionArea
			{
				Map = new CorrectionArea.CorrectionDirection[]
				{
					CorrectionArea.CorrectionDirection.Left  , CorrectionArea.CorrectionDirection.Down , CorrectionArea.CorrectionDirection.Down   , CorrectionArea.CorrectionDirection.Right ,
					CorrectionArea.CorrectionDirection.Left  , CorrectionArea.CorrectionDirection.Left , CorrectionArea.CorrectionDirection.Right  , CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Left  , CorrectionArea.CorrectionDirection.Left , CorrectionArea.CorrectionDirection.Right  , CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Left  , CorrectionArea.CorrectionDirection.Left , CorrectionArea.CorrectionDirection.Right  , CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Left  , CorrectionArea.CorrectionDirection.Left , CorrectionArea.CorrectionDirection.Right  , CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Left  , CorrectionArea.CorrectionDirection.Left , CorrectionArea.CorrectionDirection.Right  , CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Left  , CorrectionArea.CorrectionDirection.Left , CorrectionArea.CorrectionDirection.Right  , CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Left  , CorrectionArea.CorrectionDirection.Left , CorrectionArea.CorrectionDirection.Right  , CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Left  , CorrectionArea.CorrectionDirection.Left , CorrectionArea.CorrectionDirection.Right  , CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Left  , CorrectionArea.CorrectionDirection.Left , CorrectionArea.CorrectionDirection.Right  , CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Left  , CorrectionArea.CorrectionDirection.Left , CorrectionArea.CorrectionDirection.Right  , CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Left  , CorrectionArea.CorrectionDirection.Up   , CorrectionArea.CorrectionDirection.Up     , CorrectionArea.CorrectionDirection.Right
				},

				Bounds = new GridRect
				{
					Left   = 18,
					Bottom = 6,
					Right  = 21,
					Top    = 17,
				}
			},

			// Above top bridge
			new CorrectionArea
			{
				Map = new CorrectionArea.CorrectionDirection[]
				{
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Down , CorrectionArea.CorrectionDirection.Down , CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left , CorrectionArea.CorrectionDirection.Right, CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left    , CorrectionArea.CorrectionDirection.Right   , CorrectionArea.CorrectionDirection.Right,
					CorrectionArea.CorrectionDirection.Left, CorrectionArea.CorrectionDirection.Left   , CorrectionArea.CorrectionDirection.Right , CorrectionArea.CorrectionDirection.Right
				},

				Bounds = new GridRect
				{
					Left   = 18,
					Bottom = 20,
					Right  = 21,
					Top    = 23,
				}
			}
		};

		#endregion
	}
}
