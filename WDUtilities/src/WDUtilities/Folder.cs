/*
 * Models one directory or drive as a node for a bindable folder tree. Its children are filled into
 * a collection sorted by name, either lazily on first access to ItemSource or through Refresh.
 * Selection, expansion and enabled state raise PropertyChanged for bindings. Whether a node is
 * enabled is decided once at construction by matching its path against the disabled-path list,
 * which is passed on to each child.
 */
using System;
using System.IO;
using System.ComponentModel;

namespace WDUtilities
{
	public class Folder : IComparable<Folder>, INotifyPropertyChanged
	{
		protected readonly DriveInfo Info;
		protected readonly string[] DisabledPaths;
		public readonly string FullPath;

		private bool _isSelected;
		private bool _isExpanded;
		private bool _isEnabled;

		protected SortableObservableCollection<Folder> _items;

		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				var e = new PropertyChangedEventArgs(propertyName);
				handler(this, e);
			}
		}


		public Folder(string path, string[] disabledPaths)
		{
			FullPath = path;
			DisabledPaths = disabledPaths;
			// IsEnabled is computed only here; later changes come only through the setter.
			IsEnabled = !IsDisabled();
		}

		public Folder(DriveInfo info, string[] disabledPaths)
		{
			Info = info;
			FullPath = info.Name;
			DisabledPaths = disabledPaths;
			IsEnabled = !IsDisabled();
		}


		/// <summary>
		/// Each disabled entry gains a trailing separator and is then matched with an ordinal,
		/// case-sensitive substring test, not a prefix test. For example, "C:\Temp" becomes
		/// "C:\Temp\"; it matches "C:\Temp\a\" but not "C:\Temporary\".
		/// </summary>
		protected virtual bool IsDisabled()
		{
			bool result = false;

			if (this.DisabledPaths != null)
			{
				string dPath;
				foreach (string d in this.DisabledPaths)
				{
					dPath = d;
					if (!dPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
						dPath += Path.DirectorySeparatorChar.ToString();

					if (this.FullPath.Contains(dPath))
					{
						result = true;
						break;
					}
				}
			}

			return result;
		}

		public string Name
		{
			get
			{
				string result = null;
				if (!String.IsNullOrEmpty(this.FullPath))
				{
					// Trailing slashes are trimmed before the last segment is taken. For a drive
					// root such as "C:\" the result is empty, so the full path is returned
					// instead.
					result = Path.GetFileName(this.FullPath.TrimEnd(new char[] { '\\', '/' }));
				}

				if (!String.IsNullOrEmpty(result))
					return result;

				return this.FullPath;
			}
		}

		public override string ToString()
		{
			if (Info != null)
			{
				// Drive nodes show the volume label followed by the drive name without its
				// separators in parentheses.
				return String.Format("{0} ({1})", Info.VolumeLabel,
					Info.Name.Trim(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar })).Trim();
			}

			return Name;
		}


		public bool IsSelected
		{
			get { return _isSelected; }
			set
			{
				_isSelected = value;
				this.OnPropertyChanged("IsSelected");
			}
		}

		public bool IsExpanded
		{
			get { return _isExpanded; }
			set
			{
				_isExpanded = value;
				this.OnPropertyChanged("IsExpanded");
			}
		}

		public bool IsEnabled
		{
			get { return _isEnabled; }
			set
			{
				_isEnabled = value;
				this.OnPropertyChanged("IsEnabled");
			}
		}

		/// <summary>
		/// Without clear, existing children are kept and only names not yet present are inserted,
		/// so removed directories stay listed until a clearing refresh.
		/// </summary>
		public virtual void Refresh(bool clear = false)
		{
			// if this is the first time, then _items will be null so create the _items collection
			if (_items == null)
			{
				_items = new SortableObservableCollection<Folder>();
				this.OnPropertyChanged("ItemSource");
			}
			else if (clear)
			{
				_items.Clear();
			}

			GetSubFolders();
		}

		public SortableObservableCollection<Folder> ItemSource
		{
			get
			{
				// this gets called by the thread that creates the object so
				// the items collection will be filled in lazily
				if (_items == null)
				{
					_items = new SortableObservableCollection<Folder>();
					this.OnPropertyChanged("ItemSource");
					GetSubFolders();
				}

				return _items;
			}
		}

		public virtual void GetSubFolders()
		{
			try
			{
				string fName;
				// Needs _items to be non-null, which Refresh and ItemSource ensure. Any exception
				// silently stops the enumeration and leaves a partial list.
				foreach (string d in System.IO.Directory.GetDirectories(this.FullPath))
				{
					fName = d;

					if (!fName.EndsWith(Path.DirectorySeparatorChar.ToString()))
						fName += Path.DirectorySeparatorChar.ToString();

					DirectoryInfo directory = new DirectoryInfo(fName);
					// Reparse points such as junctions and symbolic links are left out of the
					// tree.
					if ((directory.Attributes & FileAttributes.ReparsePoint) != FileAttributes.ReparsePoint)
					{
						Folder item = new Folder(fName, DisabledPaths);
						// BinarySearch relies on the collection staying sorted by Name. Inserting
						// at ~index keeps it sorted, and a name already present is skipped.
						int index = _items.BinarySearch(item);
						if (index < 0)
							_items.Insert(~index, item);
					}
				}
			}

			catch (System.Exception)
			{
				// do nothing
			}
		}

		#region IComparable<Folder> Members

		/// <summary>
		/// Orders nodes by a culture-sensitive comparison of their names.
		/// </summary>
		public int CompareTo(Folder b)
		{
			return this.Name.CompareTo(b.Name);
		}

		#endregion
		#region IEquatable<Folder> Members

		/// <summary>
		/// Compares names only and does not override object.Equals.
		/// </summary>
		public bool Equals(Folder b)
		{
			return Name.Equals(b.Name);
		}

		#endregion
	}
}
