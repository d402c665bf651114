using UnityEngine;

 namespace UnityEngine.UI
 {
     /// <summary>
     /// Layout a GameObject's children components from top left to bottom
     /// right.
     /// </summary>
 
     public class AutoSizeGridLayout : LayoutGroup
     {
         #region Enums
         /// <summary>
         /// Which of the four corners to start from.
         /// </summary>
         public enum Corner
         {
             /// <summary>
             /// Start at the UpperLeft corner.
             /// </summary>
             UpperLeft = 0,
 
             /// <summary>
             /// Start at the UpperRight corner.
             /// </summary>
             UpperRight = 1,
 
             /// <summary>
             /// Start at the LowerLeft corner.
             /// </summary>
             LowerLeft = 2,
 
             /// <summary>
             /// Start at the LowerRight corner.
             /// </summary>
             LowerRight = 3
         }
 
         /// <summary>
         /// Which direction to fill first.
         /// </summary>
         public enum Axis
         {
             /// <summary>
             /// Fill horizontally first.
             /// </summary>
             Horizontal = 0,
 
             /// <summary>
             /// Fill vertically first.
             /// </summary>
             Vertical = 1
         }
 
         /// <summary>
         /// Constraints to the number of items to allow.
         /// </summary>
         public enum Constraint
         {
             /// <summary>
             /// Allow any number of rows/column.
             /// </summary>
             Flexible= 0,
 
             /// <summary>
             /// Fixed number of columns.
             /// </summary>
             FixedColumnCount = 1,
 
             /// <summary>
             /// Fixed number of rows.
             /// </summary>
             FixedRowCount = 2
         }
         #endregion

         // Inspector Properties
         [SerializeField]
         protected Corner m_StartCorner = Corner.UpperLeft;
         [SerializeField]
         protected Axis m_StartAxis = Axis.Horizontal;
         /// <summary>
         /// Not serialized, so the cell size is always reset to 100x100 rather than kept from the
         /// inspector.
         /// </summary>
         protected Vector2 m_CellSize = new Vector2(100, 100);
         [SerializeField]
         protected Vector2 m_Spacing = Vector2.zero;
         [SerializeField]
         protected Constraint m_Constraint = Constraint.Flexible;
         [SerializeField]
         protected int m_ConstraintCount = 2;
         
         protected AutoSizeGridLayout()
         {
         }
         
         #region Properties
         /// <summary>
         /// Which corner should the first cell be placed in?
         /// </summary>
         public Corner startCorner { get { return m_StartCorner; } set { SetProperty(ref m_StartCorner, value); } }
 
         /// <summary>
         /// Which axis should cells be placed along first
         /// </summary>
         public Axis startAxis { get { return m_StartAxis; } set { SetProperty(ref m_StartAxis, value); } }
 
         
         /// <summary>
         /// The size to use for each cell in the grid.
         /// </summary>
         public Vector2 cellSize { get { return m_CellSize; } set { SetProperty(ref m_CellSize, value); } }
 
         /// <summary>
         /// The spacing to use between layout elements in the grid on both axes.
         /// </summary>
         public Vector2 spacing { get { return m_Spacing; } set { SetProperty(ref m_Spacing, value); } }
 
         /// <summary>
         /// Which constraint to use for the position of elements.
         /// </summary>
         public Constraint constraint { get { return m_Constraint; } set { SetProperty(ref m_Constraint, value); } }
 
         /// <summary>
         /// How many cells to use for the fixed depending on the contraint.
         /// </summary>
         public int constraintCount { get { return m_ConstraintCount; } set { SetProperty(ref m_ConstraintCount, Mathf.Max(1, value)); } }
         #endregion
         
 
         /// <summary>
         /// Called by the layout system to calculate the horizontal component.
         /// </summary>
         public override void CalculateLayoutInputHorizontal()
         {
             // The base call collects rectChildren, which the counts below use.
             base.CalculateLayoutInputHorizontal();
             int minColumns = 0;
             int preferredColumns = 0;
             if (m_Constraint == Constraint.FixedColumnCount)
             {
                 minColumns = preferredColumns = m_ConstraintCount;
             }
             else if (m_Constraint == Constraint.FixedRowCount)
             {
                 // Subtracting 0.001 keeps exact divisions from rounding up; 6 children in 3 rows
                 // gives 2 columns, 7 gives 3.
                 minColumns = preferredColumns = Mathf.CeilToInt(rectChildren.Count / (float)m_ConstraintCount - 0.001f);
             }
             else
             {
                 minColumns = 1;
                 // Flexible grids prefer a square layout; 10 children gives 4 preferred columns.
                 preferredColumns = Mathf.CeilToInt(Mathf.Sqrt(rectChildren.Count));
             }
 
             // Width is padding plus cells and the spacing between them; 3 columns of 100 with
             // spacing 10 gives 320 plus padding.
             SetLayoutInputForAxis(
                 padding.horizontal + (cellSize.x + spacing.x) * minColumns - spacing.x,
                 padding.horizontal + (cellSize.x + spacing.x) * preferredColumns - spacing.x,
                 -1, 0);
         }
 
         /// <summary>
         /// Called by the layout system to calculate the vertical component.
         /// </summary>
         public override void CalculateLayoutInputVertical()
         {
             int minRows = 0;
             if (m_Constraint == Constraint.FixedColumnCount)
             {
                 minRows = Mathf.CeilToInt(rectChildren.Count / (float)m_ConstraintCount - 0.001f);
             }
             else if (m_Constraint == Constraint.FixedRowCount)
             {
                 minRows = m_ConstraintCount;
             }
             else
             {
                 float width = rectTransform.rect.size.x;
                 // Columns that fit the current width; one spacing is added back since n cells
                 // need only n-1 gaps. Width 330, cell 100, spacing 10 fits 3.
                 int cellCountX = Mathf.Max(1, Mathf.FloorToInt((width - padding.horizontal + spacing.x + 0.001f) / (cellSize.x + spacing.x)));
                 minRows = Mathf.CeilToInt(rectChildren.Count / (float)cellCountX);
             }
 
             // The same height is used as minimum and preferred, so this layout never asks for
             // extra height.
             float minSpace = padding.vertical + (cellSize.y + spacing.y) * minRows - spacing.y;
             SetLayoutInputForAxis(minSpace, minSpace, -1, 1);
         }
 
         /// <summary>
         /// Called by the layout system to set the horizonal position of the passed in rect.
         /// The values are calculated for each of the cells in the CalculateLayoutHorizontal
         /// </summary>
         public override void SetLayoutHorizontal()
         {
             SetCellsAlongAxis(0);
         }
 
         /// <summary>
         /// Called by the layout system to set the vertical position of the passed in rect.
         /// The values are calculated for each of the cells in the CalculateLayoutHorizontal
         /// </summary>
         public override void SetLayoutVertical()
         {
             SetCellsAlongAxis(1);
         }
 
         /// <summary>
         /// Axis 0 only takes control of anchors and sets a nominal size; positions and stretched
         /// sizes are set on axis 1, after the width is known.
         /// </summary>
         void SetCellsAlongAxis(int axis)
         {
             if (axis == 0)
             {
                 // Only set the sizes when coming from the horizotnal axis.
                 // We have no control over the vertical axis - since the preferred height is fixed.
                 for (int i = 0; i < rectChildren.Count; i++)
                 {
                     RectTransform rect = rectChildren[i];
 
                     m_Tracker.Add(this, rect,
                         DrivenTransformProperties.Anchors |
                         DrivenTransformProperties.AnchoredPosition |
                         DrivenTransformProperties.SizeDelta);
					 
					 // Anchoring to the top-left corner is what the offsets from SetChildAlongAxis
					 // assume.
					 rect.anchorMin = Vector2.up;
					 rect.anchorMax = Vector2.up;
                     rect.sizeDelta = cellSize;
                 }
                 return;
             }
 
             float width = rectTransform.rect.size.x;
             float height = rectTransform.rect.size.y;
 
             int cellCountX = 1;
             int cellCountY = 1;
             if (m_Constraint == Constraint.FixedColumnCount)
             {
                 cellCountX = m_ConstraintCount;
                 cellCountY = Mathf.CeilToInt(rectChildren.Count / (float)cellCountX - 0.001f);
             }
             else if (m_Constraint == Constraint.FixedRowCount)
             {
                 cellCountY = m_ConstraintCount;
                 cellCountX = Mathf.CeilToInt(rectChildren.Count / (float)cellCountY - 0.001f);
             }
             else
             {
                 // A zero or negative step would divide by zero, so the count is left unbounded
                 // and clamped by child count later.
                 if (cellSize.x + spacing.x <= 0)
                     cellCountX = int.MaxValue;
                 else
                     cellCountX = Mathf.Max(1, Mathf.FloorToInt((width - padding.horizontal + spacing.x + 0.001f) / (cellSize.x + spacing.x)));
 
                 if (cellSize.y + spacing.y <= 0)
                     cellCountY = int.MaxValue;
                 else
                     cellCountY = Mathf.Max(1, Mathf.FloorToInt((height - padding.vertical + spacing.y + 0.001f) / (cellSize.y + spacing.y)));
             }
 
             // Corner enum values encode right as bit 0 and lower as bit 1; LowerRight 3 gives X 1
             // and Y 1.
             int cornerX = (int)startCorner % 2;
             int cornerY = (int)startCorner / 2;
 
             int cellsPerMainAxis, actualCellCountX, actualCellCountY;
             if (startAxis == Axis.Horizontal)
             {
                 cellsPerMainAxis = cellCountX;
                 // Clamped to the child count so a few children do not reserve empty columns.
                 actualCellCountX = Mathf.Clamp(cellCountX, 1, rectChildren.Count);
                 // Rows are only as many as needed; 7 children at 3 per row gives 3 rows.
                 actualCellCountY = Mathf.Clamp(cellCountY, 1, Mathf.CeilToInt(rectChildren.Count / (float)cellsPerMainAxis));
             }
             else
             {
                 cellsPerMainAxis = cellCountY;
                 actualCellCountY = Mathf.Clamp(cellCountY, 1, rectChildren.Count);
                 actualCellCountX = Mathf.Clamp(cellCountX, 1, Mathf.CeilToInt(rectChildren.Count / (float)cellsPerMainAxis));
             }
 
             Vector2 requiredSpace = new Vector2(
                 actualCellCountX * cellSize.x + (actualCellCountX - 1) * spacing.x,
                 actualCellCountY * cellSize.y + (actualCellCountY - 1) * spacing.y
                 );
             Vector2 startOffset = new Vector2(
                 GetStartOffset(0, requiredSpace.x),
                 GetStartOffset(1, requiredSpace.y)
                 );
 
             for (int i = 0; i < rectChildren.Count; i++)
             {
                 int positionX;
                 int positionY;
                 if (startAxis == Axis.Horizontal)
                 {
                     // Filling horizontally, index 5 with 3 per row goes to column 2, row 1.
                     positionX = i % cellsPerMainAxis;
                     positionY = i / cellsPerMainAxis;
                 }
                 else
                 {
                     positionX = i / cellsPerMainAxis;
                     positionY = i % cellsPerMainAxis;
                 }
 
                 // Mirrored when starting from a right or lower corner.
                 if (cornerX == 1)
                     positionX = actualCellCountX - 1 - positionX;
                 if (cornerY == 1)
                     positionY = actualCellCountY - 1 - positionY;
 
                 // Cells stretch to share the full inner width evenly instead of using cellSize;
                 // width 330, padding 0, spacing 10, 3 columns gives 103.33 each.
                 float sizeX = (width - spacing[0] * (actualCellCountX - 1) - padding.left - padding.right) / actualCellCountX;

                 SetChildAlongAxis(rectChildren[i], 0, startOffset.x + (sizeX + spacing[0]) * positionX, sizeX);

                 // Height is likewise divided among the rows actually used.
                 float sizeY = (height - spacing[1] * (actualCellCountY - 1) - padding.top - padding.bottom) / actualCellCountY;
                 SetChildAlongAxis(rectChildren[i], 1, startOffset.y + (sizeY + spacing[1]) * positionY, sizeY);
             }
         }
     }
 }
