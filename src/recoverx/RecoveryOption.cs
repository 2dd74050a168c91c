/*
 * Holds one shared set of recoverable file types in five categories (picture, video, document,
 * others, apple), each entry carrying a short name, a display caption and a checked flag. The
 * instance is built on first request and reused, so every caller reads and edits the same arrays.
 * LoadDefault resets the flags to pictures only, CheckSelectItems tells whether anything outside
 * apple is selected, and the per-category methods turn each category's flags into "T" or "F".
 */
namespace recoverx {
    public class RecoveryOption {
        /// <summary>
        /// A struct, so arrays hold items by value: writing through an index such as
        /// picture[i].IsChecked changes the stored item, but changing a copy taken from foreach or
        /// a local variable does not.
        /// </summary>
        public struct CheckBoxItem {
            public string name;
            public string caption;
            public bool IsChecked;
        }

        /// <summary>
        /// Null until getRecoveryOptionInstance first runs; after that it keeps the one instance,
        /// as nothing else assigns it.
        /// </summary>
        private static RecoveryOption recoveryOption;
        public CheckBoxItem[] picture;
        public CheckBoxItem[] video;
        public CheckBoxItem[] document;
        public CheckBoxItem[] others;
        public CheckBoxItem[] apple;
        /// <summary>
        /// Holds the same array objects as the five category fields, in the order picture, video,
        /// document, others, apple, so a change through all[1][2] shows up in video[2].
        /// </summary>
        public CheckBoxItem[][] all;

        public static RecoveryOption getRecoveryOptionInstance() {
            if (recoveryOption == null) {
                recoveryOption = new RecoveryOption();
            }
            return recoveryOption;
        }

        /// <summary>
        /// Private so instances come only from getRecoveryOptionInstance. Every item starts
        /// unchecked because IsChecked is left at its default of false.
        /// </summary>
        private RecoveryOption() {
            // Items keep their listed order here and in all; psd/psb and ra/rm share a caption, so
            // only name tells each pair apart.
            picture = new CheckBoxItem[] 
            {
                new CheckBoxItem { name = "avif", caption = "AV1 Image File Format" },
                new CheckBoxItem { name = "bmp", caption = "BMP bitmap image" },
                new CheckBoxItem { name = "crw", caption = "Canon Raw picture" },
                new CheckBoxItem { name = "dsc", caption = "Nikon dsc" },
                new CheckBoxItem { name = "gif", caption = "Graphic Interchange Format" },
                new CheckBoxItem { name = "jpg", caption = "JPG picture" },
                new CheckBoxItem { name = "orf", caption = "Olympus Raw Format picture" },
                new CheckBoxItem { name = "png", caption = "Portable/JPEG/Multiple-Image Network Graphics" },
                new CheckBoxItem { name = "raf", caption = "Raw Fujifilm picture" },
                new CheckBoxItem { name = "raw", caption = "Contax picture RAW" },
                new CheckBoxItem { name = "rw2", caption = "Panasonic/Leica RAW" },
                new CheckBoxItem { name = "svg", caption = "Scalable Vector Graphics" },
                new CheckBoxItem { name = "tif", caption = "Other raw file formats (tif/pef/nef/dcr/sr2/cr2)" },
                new CheckBoxItem { name = "webp", caption = "Web picture" },
            };

            video = new CheckBoxItem[] 
            {
                new CheckBoxItem { name = "asf", caption = "ASF/WMA/WMV:Advanced Streaming Format"},
                new CheckBoxItem { name = "m2ts", caption = "Blu-ray MPEG-2" },
                new CheckBoxItem { name = "mkv", caption = "Matroska" },
                new CheckBoxItem { name = "mov", caption = "mov/mp4/3gp/3g2/jp2" },
                new CheckBoxItem { name = "mpg", caption = "Moving Picture Experts Group video" },
                new CheckBoxItem { name = "riff", caption = "RIFF audio/video: wav, cdr, avi"},
                new CheckBoxItem { name = "swf", caption = "Macromedia Flash" },
                new CheckBoxItem { name = "TiVo", caption = "TiVo video record" },
                new CheckBoxItem { name = "ts", caption = "MPEG transport stream (TS)" },
                new CheckBoxItem { name = "wtv", caption = "Windows Media Center TV" }
            };

            document = new CheckBoxItem[] 
            {
                new CheckBoxItem { name = "cwk", caption = "AppleWorks" },
                new CheckBoxItem { name = "doc", caption = "Microsoft Office Document (doc/xls/ppt/vsd)" },
                new CheckBoxItem { name = "docx", caption = "Microsoft Word 2007+ document" },
                new CheckBoxItem { name = "pdf", caption = "Portable Document Format, Adobe Illustrator" },
                new CheckBoxItem { name = "pptx", caption = "Microsoft PowerPoint 2007+ presentation" },
                new CheckBoxItem { name = "psb", caption = "Adobe Photoshop Image" },
                new CheckBoxItem { name = "psd", caption = "Adobe Photoshop Image" },
                new CheckBoxItem { name = "txt", caption = "Text files with header: rtf,xml,xhtml,mbox/imm,pm,ram,reg,sh,slk,stp,jad,url" },
                new CheckBoxItem { name = "xlsx", caption = "Microsoft Excel 2007+ workbook" },

            };

            others = new CheckBoxItem[] 
            {
                new CheckBoxItem { name = "aif", caption = "Audio Interchange File Format" },
                new CheckBoxItem { name = "fcp", caption = "Final Cut Pro" },
                new CheckBoxItem { name = "iso", caption = "ISO" },
                new CheckBoxItem { name = "itu", caption = "iTunes" },
                new CheckBoxItem { name = "mid", caption = "MIDI Musical Instrument Digital Interface" },
                new CheckBoxItem { name = "mp3", caption = "MP3 audio (MPEG ADTS, layer III, v1)" },
                new CheckBoxItem { name = "ogg", caption = "OGG audio" },
                new CheckBoxItem { name = "ra", caption = "Real Audio" },
                new CheckBoxItem { name = "rm", caption = "Real Audio" },
            };

            apple = new CheckBoxItem[] 
            {
                new CheckBoxItem { name = "heic", caption = "HEIC image" },
            };

            all = new CheckBoxItem[][] { 
                picture, video, document, others, apple
            };
        }

        /// <summary>
        /// Checks every picture entry and clears every other one, apple included; afterwards
        /// isPictureEnable returns "T" and the other three methods return "F".
        /// </summary>
        public void LoadDefault() {
            for (int i = 0; i < picture.Length; i++) {
                picture[i].IsChecked = true;
            }

            for (int i = 0; i < video.Length; i++) {
                video[i].IsChecked = false;
            }

            for (int i = 0; i < document.Length; i++) {
                document[i].IsChecked = false;
            }

            for (int i = 0; i < others.Length; i++) {
                others[i].IsChecked = false;
            }

            for (int i = 0; i < apple.Length; i++) {
                apple[i].IsChecked = false;
            }
        }

        /// <summary>
        /// ORs the flags of picture, video, document and others; apple entries are not read, so a
        /// selection of only heic still returns false. It also returns false when every array is
        /// empty.
        /// </summary>
        public bool CheckSelectItems() {
            bool hasSelected = false;

            for (int i = 0; i < picture.Length; i++) {
                hasSelected |= picture[i].IsChecked;
            }

            for (int i = 0; i < video.Length; i++) {
                hasSelected |= video[i].IsChecked;
            }

            for (int i = 0; i < document.Length; i++) {
                hasSelected |= document[i].IsChecked;
            }

            for (int i = 0; i < others.Length; i++) {
                hasSelected |= others[i].IsChecked;
            }

            return hasSelected;
        }

        /// <summary>
        /// Any single checked picture entry gives "T"; none checked, or an empty array, gives "F".
        /// </summary>
        public string isPictureEnable() {
            bool hasPicture = false;
            for (int i = 0; i < picture.Length; i++) {
                hasPicture |= picture[i].IsChecked;
            }

            if (hasPicture)
                return "T";
            else
                return "F";
        }

        /// <summary>
        /// Same rule for video: with only mkv checked, the loop sets hasVideo on the third item and
        /// the result is "T".
        /// </summary>
        public string isVideoEnable() {
            bool hasVideo = false;
            for (int i = 0; i < video.Length; i++) {
                hasVideo |= video[i].IsChecked;
            }

            if (hasVideo)
                return "T";
            else
                return "F";
        }

        /// <summary>
        /// Same any-checked rule over the document array, returning "T" or "F".
        /// </summary>
        public string isDocumentEnable() {
            bool hasDocument = false;
            for (int i = 0; i < document.Length; i++) {
                hasDocument |= document[i].IsChecked;
            }
            if (hasDocument)
                return "T";
            else
                return "F";
        }

        /// <summary>
        /// Same rule over the others array; apple has no counterpart among these methods.
        /// </summary>
        public string isOthersEnable() {
            bool hasOthers = false;
            for (int i = 0; i < others.Length; i++) {
                hasOthers |= others[i].IsChecked;
            }
            if (hasOthers)
                return "T";
            else
                return "F";
        }
    }
}
