/*
 * Arranges child elements in a grid filled row by row, with each column as wide as its widest cell
 * and each row as tall as its tallest cell. Adding or inserting children reruns calculateSize,
 * which rebuilds the column-width and row-height tables that render reads when placing cells. With
 * no column count given, every child goes into a single row. The outer margin pads the grid's
 * border and the inner margin separates neighbouring cells.
 */
using UnityEngine;
using System;

namespace MeldeMex {
	public class GuiGridLayout : GuiLayout
	{
		private float mOuterMargin = 0;
		private float mInnerMargin = 0;
		private bool mAutoColumns;
		private float[] mColumnWidths;
		private float[] mRowHeights;
		private int mColums;
		private int mRows;
		
		/// <summary>
		/// A column count of -1 selects auto mode, in which calculateSize sets the column count to
		/// the number of children.
		/// </summary>
		public GuiGridLayout(int columns = -1, GuiFlags flags = GuiFlags.None)
		{
			mFlags = flags;
			mColums = columns;
			mAutoColumns = mColums == -1;
			
			// Default spacing: the border gets twice the shared margin constant and the gaps
			// between cells get half of it.
			mOuterMargin = GuiConstants.getMargin() * 2;
			mInnerMargin = GuiConstants.getMargin() * 0.5f;
		}
		
		public void setMargin(float margin)
		{
			mOuterMargin = margin;
			mInnerMargin = margin;
		}
		
		public override void setOuterMargin(float margin)
		{
			mOuterMargin = margin;
		}
		
		public override void setInnerMargin(float margin)
		{
			mInnerMargin = margin;
		}
		
		public float getInnerMargin()
		{	
			return mInnerMargin;
		}
		
		public float getOuterMargin()
		{
			return mOuterMargin;
		}
		
		public Vector2 calculateSize()
		{
			// In auto mode the count is reset on every call, so all children stay on one row.
			if (mAutoColumns) {
				mColums = mElements.Count;
			}

			// In auto mode an empty grid would leave zero columns, and the row division below
			// would divide by zero.
			if (mElements.Count == 0)
			{
				throw new Exception("Empty layout");
			}
			
			// Ceiling division: 7 children in 3 columns give 1 + 6/3 = 3 rows, and the last row
			// holds one child.
			mRows = 1 + (mElements.Count - 1) / mColums;
			
			// mRows must be set before this loop because getColumnWidth scans every row.
			float width = 0;
			mColumnWidths = new float[mColums];
			for (int col = 0; col < mColums; col ++)
			{
				float columnWidth = getColumnWidth(col);
				width += columnWidth;
				mColumnWidths[col] = columnWidth;
			}
			
			float height = 0;
			mRowHeights = new float[mRows];
			for (int row = 0; row < mRows; row ++)
			{
				float rowHeight = getRowHeight(row);
				height += rowHeight;
				mRowHeights[row] = rowHeight;
			}
			
			// Example: columns 50 and 30, rows 20 and 20, outer margin 10, inner margin 5 give (80
			// + 20 + 5, 40 + 20 + 5) = (105, 65).
			return new Vector2(width + mOuterMargin * 2 + mInnerMargin * (mColums - 1), height + mOuterMargin * 2 + mInnerMargin * (mRows - 1));
		}
		
		private float getColumnWidth(int column)
		{
			float maxY = 0;
			
			for (int row = 0; row < mRows; row ++)
			{
				// Children are stored row-major, so a column's cells lie mColums apart; the bounds
				// check skips the empty tail of the last row.
				int index = column + (mColums * row);
				
				if (index < mElements.Count)
				{
					float height = mElements[index].getSize().x;
					
					if (height > maxY)
					{
						maxY = height;
					}
				}
			}
			
			return maxY;
		}
		
		private float getRowHeight(int row)
		{
			float maxY = 0;
			
			for (int column = 0; column < mColums; column ++)
			{
				int index = row * mColums + column;
				
				if (index < mElements.Count)
				{
					float height = mElements[index].getSize().y;
					
					if (height > maxY)
					{
						maxY = height;
					}
				}
			}
			
			return maxY;
		}
		
		public override void render()
		{	
			renderBackground();

			bool enabled = UnityEngine.GUI.enabled;

			// The pointer starts at the top-left of the first cell, inside the outer margin.
			Vector3 pointer = mRect.position + new Vector2(mOuterMargin, mOuterMargin);
			float initialX = pointer.x;
			
			int rowCount = 0;
			
			for (int i = 0; i < mElements.Count; i ++)
			{
				int col = i % mColums;
				
				Vector2 elementPosition = pointer;
				GuiElement component = mElements[i];
				
				// Offsets are measured against the cached column width and row height, so a child
				// smaller than its cell can be shifted within it.
				if (component.hasAnyFlag(GuiFlags.CenterHorizontally))
				{
					elementPosition.x += (mColumnWidths[col] - mElements[i].getSize().x) * 0.5f;
				}
				if (component.hasAnyFlag(GuiFlags.AlignRight))
				{
					elementPosition.x += (mColumnWidths[col] - mElements[i].getSize().x);
				}
				if (component.hasAnyFlag(GuiFlags.CenterVertically))
				{
					elementPosition.y += (mRowHeights[rowCount] - mElements[i].getSize().y) * 0.5f;
				}
				
				elementPosition.x = Mathf.Round(elementPosition.x);
				elementPosition.y = Mathf.Round(elementPosition.y);

				mElements[i].setPosition(elementPosition);
				mElements[i].render();
				
				// After the last column the pointer returns to the first column and moves down by
				// this row's height plus the inner margin; otherwise it moves right by this
				// column's width plus the inner margin.
				if (col == (mColums - 1))
				{
					pointer.y += (mInnerMargin + mRowHeights[rowCount]);
					pointer.x = initialX;
					rowCount ++;
				}
				else
				{
					pointer.x += (mInnerMargin + mColumnWidths[col]);
				}
			}

			renderArrows();
		}
		
		public override void add(GuiElement element)
		{
			base.add(element);
			
			mRect.size = calculateSize();
		}
		
		public override void insert(int index, GuiElement element)
		{
			base.insert(index, element);
			mRect.size = calculateSize();
		}
		
		public override void addElements(GuiLayout layout)
		{
			base.addElements(layout);
			
			// Skipping an empty source leaves the size unchanged and avoids the exception
			// calculateSize throws while the grid itself is still empty.
			if (layout.getElementCount() > 0) {
				mRect.size = calculateSize();
			}
		}
	}
}
