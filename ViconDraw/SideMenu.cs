using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ViconDraw {
	/// <summary>
	/// A bar of items along the left or right edge of a control. It fades in as the look and pointer points come
	/// near it; the pointer hovers an item, and the look point resting on the hovered item selects it.
	/// </summary>
	public class SideMenu : Component {

		/// <summary>
		/// One entry of a SideMenu.
		/// </summary>
		public class MenuItem {
			internal string text;
			internal Color forecolor;
			internal Color backcolor;

			public MenuItem(string text, Color foreColor, Color backColor) {
				this.text = text;
				this.forecolor = foreColor;
				this.backcolor = backColor;
			}

			/// <summary>
			/// The colour the item is filled with.
			/// </summary>
			public Color BackColor {
				get { return backcolor; }
				set { backcolor = value; }
			}
		}

		/// <summary>
		/// The shape the items are drawn in.
		/// </summary>
		public enum MenuItemShape {
			Round,
			Square
		}

		private List<MenuItem> items = new List<MenuItem>();
		private int selected = -1;
		private int hovered = -1;
		private double distance = double.PositiveInfinity;
		private DockStyle alignment = DockStyle.Left;
		private int barsize = 100;
		private MenuItemShape itemshape = MenuItemShape.Round;
		private int maxopacity = 255;
		private int minopacity = 0;
		private int minvisibledistance = 200;
		private Control parent = null;

		/// <summary>
		/// Occurs when the selected item changes.
		/// </summary>
		public event EventHandler SelectionChanged;
		/// <summary>
		/// Occurs when the item under the pointer changes.
		/// </summary>
		public event EventHandler HoverChanged;

		public SideMenu(IContainer container) {
			container.Add(this);
		}

		/// <summary>
		/// The items, from the top of the bar down.
		/// </summary>
		public List<MenuItem> Items { get { return items; } }

		/// <summary>
		/// Gets or sets the index of the selected item (-1 for none); a change raises SelectionChanged.
		/// </summary>
		public int SelectedIndex {
			get { return selected; }
			set {
				if (value == selected) return;
				selected = value;
				if (SelectionChanged != null) SelectionChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets or sets the selected item (null for none).
		/// </summary>
		public MenuItem SelectedItem {
			get { return (selected == -1) ? null : items[selected]; }
			set { SelectedIndex = items.IndexOf(value); }
		}

		/// <summary>
		/// The edge of ParentControl the bar sits on: Left or Right.
		/// </summary>
		public DockStyle Alignment { get { return alignment; } set { alignment = value; } }

		/// <summary>
		/// The thickness of the bar in pixels.
		/// </summary>
		public int BarSize { get { return barsize; } set { barsize = value; } }

		/// <summary>
		/// The shape the items are drawn in.
		/// </summary>
		public MenuItemShape ItemShape { get { return itemshape; } set { itemshape = value; } }

		/// <summary>
		/// The opacity (0..255) of the bar when a point is on it.
		/// </summary>
		public int MaximumOpacity { get { return maxopacity; } set { maxopacity = value; } }

		/// <summary>
		/// The opacity (0..255) of the bar when both points are MinimumVisibleDistance or further from it.
		/// </summary>
		public int MinimumOpacity { get { return minopacity; } set { minopacity = value; } }

		/// <summary>
		/// The distance in pixels from the bar within which it fades in.
		/// </summary>
		public int MinimumVisibleDistance { get { return minvisibledistance; } set { minvisibledistance = value; } }

		/// <summary>
		/// The control the bar is laid out on and drawn over.
		/// </summary>
		public Control ParentControl { get { return parent; } set { parent = value; } }

		/// <summary>
		/// Adds an item at the bottom of the bar; the first item becomes selected when nothing is.
		/// </summary>
		public void AddItem(MenuItem item) {
			items.Add(item);
			if (selected == -1) selected = 0;
		}

		/// <summary>
		/// Updates the fade, the hovered and the selected item from the look and pointer points (screen coordinates).
		/// </summary>
		public void UpdatePoints(Point look, Point pointer) {
			look = parent.PointToClient(look);
			pointer = parent.PointToClient(pointer);
			distance = Math.Min(DistanceFromBar(look), DistanceFromBar(pointer));

			int hover = IndexAt(pointer);
			if (hover != hovered) {
				hovered = hover;
				if (HoverChanged != null) HoverChanged(this, EventArgs.Empty);
			}
			if (hovered != -1 && IndexAt(look) == hovered) SelectedIndex = hovered;
		}

		/// <summary>
		/// Draws the items at the current opacity, marking the selected and the hovered one.
		/// </summary>
		public void Render(Graphics g) {
			int alpha = Opacity;
			for (int i = 0; i < items.Count; i++) {
				Rectangle r = GetItemBounds(i);
				MenuItem item = items[i];
				Brush fill = new SolidBrush(Color.FromArgb(alpha, item.backcolor));
				Pen outline = new Pen(Color.FromArgb(alpha, item.forecolor), (i == selected) ? 6 : 2);
				if (itemshape == MenuItemShape.Round) g.FillEllipse(fill, r);
				else g.FillRectangle(fill, r);
				if (i == selected || i == hovered) {
					if (itemshape == MenuItemShape.Round) g.DrawEllipse(outline, r);
					else g.DrawRectangle(outline, r);
				}
				if (item.text.Length > 0) {
					StringFormat sf = new StringFormat();
					sf.Alignment = StringAlignment.Center;
					sf.LineAlignment = StringAlignment.Center;
					g.DrawString(item.text, parent.Font, new SolidBrush(Color.FromArgb(alpha, item.forecolor)), r, sf);
				}
			}
		}

		/// <summary>
		/// The opacity for the distance of the nearest point: MaximumOpacity on the bar, fading to MinimumOpacity
		/// at MinimumVisibleDistance.
		/// </summary>
		private int Opacity {
			get {
				if (distance >= minvisibledistance) return minopacity;
				return (int)(maxopacity - (maxopacity - minopacity) * distance / minvisibledistance);
			}
		}

		private double DistanceFromBar(Point p) {
			if (alignment == DockStyle.Right) return Math.Max(0, parent.ClientSize.Width - barsize - p.X);
			return Math.Max(0, p.X - barsize);
		}

		/// <summary>
		/// The items share the parent's client height evenly, each centred in its slot of the bar.
		/// </summary>
		private Rectangle GetItemBounds(int index) {
			int slot = parent.ClientSize.Height / items.Count;
			int size = Math.Min(barsize, slot) - 10;
			int left = (alignment == DockStyle.Right) ? parent.ClientSize.Width - barsize : 0;
			return new Rectangle(left + (barsize - size) / 2, index * slot + (slot - size) / 2, size, size);
		}

		private int IndexAt(Point p) {
			for (int i = 0; i < items.Count; i++) {
				if (GetItemBounds(i).Contains(p)) return i;
			}
			return -1;
		}
	}
}
