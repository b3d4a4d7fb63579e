// Stand-in for DevExpress (DevExpress.Utils): small shared types; image collections and SVG images are empty holders.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;

namespace DevExpress.Utils
{
	public enum DefaultBoolean
	{
		True,
		False,
		Default
	}

	/// <summary>A collection that tells its owner about every change.</summary>
	public class NotifyingCollection<T> : Collection<T>
	{
		readonly Action m_changed;

		internal NotifyingCollection(Action changed)
		{
			m_changed = changed;
		}

		public void AddRange(IEnumerable<T> items)
		{
			foreach (T item in items)
				Items.Add(item);
			m_changed();
		}

		protected override void InsertItem(int index, T item)
		{
			base.InsertItem(index, item);
			m_changed();
		}

		protected override void SetItem(int index, T item)
		{
			base.SetItem(index, item);
			m_changed();
		}

		protected override void RemoveItem(int index)
		{
			base.RemoveItem(index);
			m_changed();
		}

		protected override void ClearItems()
		{
			base.ClearItems();
			m_changed();
		}
	}

	/// <summary>Holder for serialized images (kept empty).</summary>
	[Serializable]
	public class ImageCollectionStreamer
	{
	}

	public class ImageCollection : Component, ISupportInitialize
	{
		public ImageCollection(IContainer container)
		{
			container.Add(this);
		}

		public ImageCollectionStreamer ImageStream { get; set; }

		public Size ImageSize { get; set; } = new Size(16, 16);

		void ISupportInitialize.BeginInit()
		{
		}

		void ISupportInitialize.EndInit()
		{
		}
	}

	public delegate void PropertyCancelEventHandler(object sender, PropertyCancelEventArgs e);

	/// <summary>Raised before a property of Owner is written; Cancel leaves it out.</summary>
	public class PropertyCancelEventArgs : CancelEventArgs
	{
		public PropertyCancelEventArgs(object owner, string propertyName)
		{
			Owner = owner;
			PropertyName = propertyName;
		}

		public object Owner { get; }

		public string PropertyName { get; }
	}
}

namespace DevExpress.Utils.Extensions
{
	public static class EnumerableExtensions
	{
		/// <summary>Index of the first element matching predicate, or -1.</summary>
		public static int IndexOf<T>(this IEnumerable<T> source, Func<T, bool> predicate)
		{
			int i = 0;
			foreach (T item in source)
			{
				if (predicate(item))
					return i;
				i++;
			}
			return -1;
		}
	}
}

namespace DevExpress.Utils.Svg
{
	/// <summary>Holder for an SVG image (not drawn).</summary>
	[Serializable]
	public class SvgImage
	{
	}
}

namespace DevExpress.Utils.Animation
{
	/// <summary>Transition between workspaces (no animation is shown).</summary>
	public class PushTransition
	{
	}
}
