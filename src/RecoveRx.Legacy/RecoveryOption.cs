/*
 * Holds the catalogue of file types a user can tick before a recovery, with a checked flag for
 * each type. The constructor builds four fixed arrays of name-and-caption items and gathers them
 * in all, so the same items can be reached by category or by index. LoadDefault sets the default
 * ticks, and CheckSelectItems tells whether anything is ticked.
 */
namespace RecoveRx
{
	/// <summary>
	/// Callers change the arrays in place; the class keeps no other state and does not validate
	/// names.
	/// </summary>
	public class RecoveryOption
	{
		/// <summary>
		/// CheckBoxItem is a struct, so writing through an array element such as
		/// picture[i].IsChecked changes the stored item. Copying an element to a local and editing
		/// the copy leaves the array unchanged.
		/// </summary>
		public struct CheckBoxItem
		{
			/// <summary>
			/// A short type key kept exactly as written, including mixed case such as TiVo and the
			/// ? in tx?.
			/// </summary>
			public string name;

			public string caption;

			/// <summary>
			/// Starts false for every item until LoadDefault or a caller sets it.
			/// </summary>
			public bool IsChecked;
		}

		public RecoveryOption.CheckBoxItem[] archive;

		public RecoveryOption.CheckBoxItem[] multimedia;

		public RecoveryOption.CheckBoxItem[] office;

		public RecoveryOption.CheckBoxItem[] picture;

		public RecoveryOption.CheckBoxItem[] video;

		public RecoveryOption.CheckBoxItem[] document;

		public RecoveryOption.CheckBoxItem[] others;

		/// <summary>
		/// all holds the same four arrays, not copies, so ticking all[0][4] also ticks picture[4].
		/// Its index order is picture, video, document, others.
		/// </summary>
		public RecoveryOption.CheckBoxItem[][] all;

		/// <summary>
		/// Fills the four categories with 11, 10, 7 and 9 items, 37 in all, each created with
		/// IsChecked false. Array sizes are fixed up front, so adding a type means enlarging the
		/// matching size as well as adding an assignment.
		/// </summary>
		public RecoveryOption()
		{
			this.picture = new RecoveryOption.CheckBoxItem[11];
			this.picture[0] = new RecoveryOption.CheckBoxItem
			{
				name = "bmp",
				caption = "BMP bitmap image"
			};
			this.picture[1] = new RecoveryOption.CheckBoxItem
			{
				name = "crw",
				caption = "Canon Raw picture"
			};
			this.picture[2] = new RecoveryOption.CheckBoxItem
			{
				name = "dsc",
				caption = "Nikon dsc"
			};
			this.picture[3] = new RecoveryOption.CheckBoxItem
			{
				name = "gif",
				caption = "Graphic Interchange Format"
			};
			this.picture[4] = new RecoveryOption.CheckBoxItem
			{
				name = "jpg",
				caption = "JPG picture"
			};
			this.picture[5] = new RecoveryOption.CheckBoxItem
			{
				name = "orf",
				caption = "Olympus Raw Format picture"
			};
			this.picture[6] = new RecoveryOption.CheckBoxItem
			{
				name = "png",
				caption = "Portable/JPEG/Multiple-Image Network Graphics"
			};
			this.picture[7] = new RecoveryOption.CheckBoxItem
			{
				name = "raf",
				caption = "Raw Fujifilm picture"
			};
			this.picture[8] = new RecoveryOption.CheckBoxItem
			{
				name = "raw",
				caption = "Contax picture RAW"
			};
			this.picture[9] = new RecoveryOption.CheckBoxItem
			{
				name = "rw2",
				caption = "Panasonic/Leica RAW"
			};
			this.picture[10] = new RecoveryOption.CheckBoxItem
			{
				name = "tif",
				caption = "Other raw file formats (tif/pef/nef/dcr/sr2/cr2)"
			};
			this.video = new RecoveryOption.CheckBoxItem[10];
			this.video[0] = new RecoveryOption.CheckBoxItem
			{
				name = "asf",
				caption = "ASF/WMA/WMV:Advanced Streaming Format"
			};
			this.video[1] = new RecoveryOption.CheckBoxItem
			{
				name = "m2ts",
				caption = "Blu-ray MPEG-2"
			};
			this.video[2] = new RecoveryOption.CheckBoxItem
			{
				name = "mkv",
				caption = "Matroska"
			};
			this.video[3] = new RecoveryOption.CheckBoxItem
			{
				name = "mov",
				caption = "mov/mp4/3gp/3g2/jp2"
			};
			this.video[4] = new RecoveryOption.CheckBoxItem
			{
				name = "mpg",
				caption = "Moving Picture Experts Group video"
			};
			this.video[5] = new RecoveryOption.CheckBoxItem
			{
				name = "riff",
				caption = "RIFF audio/video: wav, cdr, avi"
			};
			this.video[6] = new RecoveryOption.CheckBoxItem
			{
				name = "swf",
				caption = "Macromedia Flash"
			};
			this.video[7] = new RecoveryOption.CheckBoxItem
			{
				name = "TiVo",
				caption = "TiVo video record"
			};
			this.video[8] = new RecoveryOption.CheckBoxItem
			{
				name = "ts",
				caption = "MPEG transport stream (TS)"
			};
			this.video[9] = new RecoveryOption.CheckBoxItem
			{
				name = "wtv",
				caption = "Windows Media Center TV"
			};
			this.document = new RecoveryOption.CheckBoxItem[7];
			this.document[0] = new RecoveryOption.CheckBoxItem
			{
				name = "cwk",
				caption = "AppleWorks"
			};
			this.document[1] = new RecoveryOption.CheckBoxItem
			{
				name = "doc",
				caption = "Microsoft Office Document (doc/xls/ppt/vsd/...), 3ds Max, MetaStock, Wilcom ES"
			};
			this.document[2] = new RecoveryOption.CheckBoxItem
			{
				name = "docx",
				caption = "MSOffice 2007 Document (docx/xlsx/pptx)"
			};
			this.document[3] = new RecoveryOption.CheckBoxItem
			{
				name = "pdf",
				caption = "Portable Document Format, Adobe Illustrator"
			};
			this.document[4] = new RecoveryOption.CheckBoxItem
			{
				name = "psb",
				caption = "Adobe Photoshop Image"
			};
			this.document[5] = new RecoveryOption.CheckBoxItem
			{
				name = "psd",
				caption = "Adobe Photoshop Image"
			};
			this.document[6] = new RecoveryOption.CheckBoxItem
			{
				name = "tx?",
				caption = "Text files with header: rtf,xml,xhtml,mbox/imm,pm,ram,reg,sh,slk,stp,jad,url"
			};
			this.others = new RecoveryOption.CheckBoxItem[9];
			this.others[0] = new RecoveryOption.CheckBoxItem
			{
				name = "aif",
				caption = "Audio Interchange File Format"
			};
			this.others[1] = new RecoveryOption.CheckBoxItem
			{
				name = "fcp",
				caption = "Final Cut Pro"
			};
			this.others[2] = new RecoveryOption.CheckBoxItem
			{
				name = "iso",
				caption = "ISO"
			};
			this.others[3] = new RecoveryOption.CheckBoxItem
			{
				name = "itu",
				caption = "iTunes"
			};
			this.others[4] = new RecoveryOption.CheckBoxItem
			{
				name = "mid",
				caption = "MIDI Musical Instrument Digital Interface"
			};
			this.others[5] = new RecoveryOption.CheckBoxItem
			{
				name = "mp3",
				caption = "MP3 audio (MPEG ADTS, layer III, v1)"
			};
			this.others[6] = new RecoveryOption.CheckBoxItem
			{
				name = "ogg",
				caption = "OGG audio"
			};
			this.others[7] = new RecoveryOption.CheckBoxItem
			{
				name = "ra",
				caption = "Real Audio"
			};
			this.others[8] = new RecoveryOption.CheckBoxItem
			{
				name = "rm",
				caption = "Real Audio"
			};
			// all must be built after the four arrays exist; otherwise it would capture null
			// slots.
			this.all = new RecoveryOption.CheckBoxItem[4][];
			this.all[0] = this.picture;
			this.all[1] = this.video;
			this.all[2] = this.document;
			this.all[3] = this.others;
		}

		/// <summary>
		/// Ticks every picture type and clears every video, document and others type. Afterwards,
		/// CheckSelectItems returns true as long as picture holds at least one item.
		/// </summary>
		public void LoadDefault()
		{
			for (int i = 0; i < this.picture.Length; i++)
			{
				this.picture[i].IsChecked = true;
			}
			for (int i = 0; i < this.video.Length; i++)
			{
				this.video[i].IsChecked = false;
			}
			for (int i = 0; i < this.document.Length; i++)
			{
				this.document[i].IsChecked = false;
			}
			for (int i = 0; i < this.others.Length; i++)
			{
				this.others[i].IsChecked = false;
			}
		}

		/// <summary>
		/// Returns true when at least one item in any of the four categories is ticked, and false
		/// when none are ticked or every array is empty.
		/// </summary>
		public bool CheckSelectItems()
		{
			bool hasSelected = false;
			for (int i = 0; i < this.picture.Length; i++)
			{
				// |= accumulates instead of returning early, so every item is visited. For
				// example, if only video[2] is ticked, hasSelected stays false through all the
				// pictures and becomes true on the third video.
				hasSelected |= this.picture[i].IsChecked;
			}
			for (int i = 0; i < this.video.Length; i++)
			{
				hasSelected |= this.video[i].IsChecked;
			}
			for (int i = 0; i < this.document.Length; i++)
			{
				hasSelected |= this.document[i].IsChecked;
			}
			for (int i = 0; i < this.others.Length; i++)
			{
				hasSelected |= this.others[i].IsChecked;
			}
			return hasSelected;
		}
	}
}
