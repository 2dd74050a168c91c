/*
 * Supplies every user-facing string in one of two languages, chosen once when an instance is
 * built. The constructor reads the operating system's installed UI culture and fills all public
 * fields with either English text or Traditional Chinese text, and this class never changes them
 * afterwards. Other code reads the fields directly, so they hold nothing useful until the
 * constructor finishes.
 */
using System.Globalization;
using System.IO;

namespace RecoveRx
{
	/// <summary>
	/// A plain holder of localized strings with no lookup by key: each message is its own field.
	/// </summary>
	public class Language
	{
		/// <summary>
		/// Fields are grouped by the prefixes Main_, Rec_, For_ and Lock_. Each one is assigned in
		/// both branches of the constructor, so a new field must be set in both the English and the
		/// Chinese block, or it stays null under one of the languages.
		/// </summary>
		public string Main_about;
		public string Main_open;
		public string Main_warning;
		public string Main_restartRec;
		public string Main_recovery;
		public string Main_format;
		public string Main_lockSD;
		public string Rec_result;
		public string Rec_start;
		public string Rec_stop;
		public string Rec_exit;
		public string Rec_restart;
		public string Rec_prepare;
		public string Rec_save;
		public string Rec_step1Msg;
		public string Rec_step2Msg;
		public string Rec_step3Msg;
		public string Rec_next;
		public string Rec_back;
		public string Rec_photo;
		public string Rec_video;
		public string Rec_document;
		public string Rec_others;
		public string Rec_selectAll;
		public string Rec_clearAll;
		public string Rec_selectDefault;
		public string Rec_savePathMsg;
		public string Rec_savePathError;
		public string Rec_fileTypeError;
		public string Rec_parName;
		public string Rec_elapTime;
		public string Rec_estiTime;
		public string Rec_savePath;
		public string For_title;
		public string For_selectDisk;
		public string For_success;
		public string For_fail;
		public string For_reinsert;
		public string For_labelErr;
		public string For_disk;
		public string For_size;
		public string For_label;
		public string For_opt;
		public string For_com;
		public string For_format;
		public string Lock_cardIn;
		public string Lock_blockCF;
		public string Lock_PW2Unlock;
		public string Lock_PW2Lock;
		public string Lock_oneCard;
		public string Lock_RDF8;
		public string Lock_lockErr;
		public string Lock_unlockErr;
		public string Lock_insertPW;
		public string Lock_insertComPW;
		public string Lock_ComPWOk;
		public string Lock_insertLength;
		public string Lock_insertNotMatch;
		public string Lock_PWLimit;
		public string Lock_PW;
		public string Lock_ComPW;

		/// <summary>
		/// Picks the language from a single culture number. Three specific values select the
		/// Chinese block, and every other value selects the English block, which returns early.
		/// </summary>
		public Language()
		{
			// InstalledUICulture is the culture the operating system was installed with, so a user
			// who only switches their display language or the thread culture still gets the
			// installation's language.
			int lCID = CultureInfo.InstalledUICulture.LCID;
			// The three nested checks act as one test: only an LCID that differs from all three
			// reaches the English block. For example, 1033 passes every check and gets English,
			// while 3076 fails the second check and drops to the Chinese assignments.
			if (lCID != 1028)
			{
				if (lCID != 3076)
				{
					if (lCID != 5124)
					{
						this.Main_about = "About";
						this.Main_warning = "Warning";
						this.Main_open = "RecoveRx is opened.";
						// The embedded \n splits this message over two lines when it is displayed.
						this.Main_restartRec = "The system will close the program automatically. \nPlease restart RecoveRx tool later.";
						this.Main_recovery = "Recover";
						this.Main_format = "Format";
						this.Main_lockSD = "SD Lock";
						this.Rec_result = "Recovery Result";
						this.Rec_start = "Start";
						this.Rec_stop = "Stop";
						this.Rec_exit = "Exit";
						this.Rec_restart = "Restart";
						this.Rec_prepare = "Preparing";
						this.Rec_save = "Please select saved path.";
						this.Rec_step1Msg = "(1/3) Select a drive to do recovery";
						this.Rec_step2Msg = "(2/3) Please select path for storing recovered files and select file types for recovery";
						this.Rec_step3Msg = "(3/3) Recovering...";
						this.Rec_next = "Next  >>";
						this.Rec_back = "<<  Back";
						this.Rec_photo = "  Photo";
						this.Rec_video = "  Video";
						this.Rec_document = "  Document";
						this.Rec_others = "  Others";
						this.Rec_selectAll = "Select All";
						this.Rec_clearAll = "Clear All";
						this.Rec_selectDefault = "Restore Default";
						// Rec_savePathMsg is an advisory note, and Rec_savePathError below is the
						// stronger message for a save path on the disk being recovered. No check
						// of the path happens here.
						this.Rec_savePathMsg = "Do not use the same drive to store recovered files. There may be unexpected results when doing recovery.";
						this.Rec_savePathError = "Your saved path is identical to the recovery disk, this will render your lost files unrecoverable. \nPlease select another saved path.";
						this.Rec_fileTypeError = "You didn't select one of the file types for recoverying.";
						this.Rec_parName = "Partition Name:";
						this.Rec_elapTime = "Elapsed Time:";
						this.Rec_estiTime = "Estimate Time Left:";
						this.Rec_savePath = "Saved Path:";
						this.For_title = "Format";
						this.For_selectDisk = "Please select a disk.";
						this.For_success = "Format success, please re-insert the card.";
						this.For_fail = "Format failed, please re-insert the card.";
						// For_reinsert ends with a space, so any text appended to it stays
						// separated from the word.
						this.For_reinsert = "Please reinsert ";
						this.For_labelErr = "Please insert the label name in english and number.";
						this.For_disk = "Disk:";
						this.For_size = "Size:";
						this.For_label = "Label:";
						this.For_opt = "Optimized Format";
						this.For_com = "Complete Format";
						this.For_format = "Format";
						this.Lock_cardIn = "Please insert SD card.";
						this.Lock_blockCF = "CF card doesn't support security feature.";
						this.Lock_PW2Unlock = "Enter Password to unlock the card.";
						this.Lock_PW2Lock = "Enter Password to lock the card.";
						this.Lock_oneCard = "Please keep only one card to lock or unlock.";
						this.Lock_RDF8 = "Please connect Contoso RDF8 USB 3.0 card reader";
						this.Lock_lockErr = "Lock error. \nPlease reinsert the card.";
						this.Lock_unlockErr = "Unlock the card failed.\nPlease reinsert the card.";
						this.Lock_insertPW = "Please insert the Password.";
						this.Lock_insertComPW = "Please insert the Confirm Password.";
						this.Lock_ComPWOk = "The Confirm Password is correct.";
						// The 8 to 32 length and the letters-and-digits rule in these messages are
						// only text; this class enforces neither.
						this.Lock_insertLength = "Please insert the Password between 8~32 words.";
						this.Lock_insertNotMatch = "Password & Confirm Password doesn't match.";
						this.Lock_PWLimit = "Please insert the password in english and number.";
						this.Lock_PW = "Password:";
						this.Lock_ComPW = "Confirm Password:";
						// Returning here keeps the Chinese assignments below from overwriting the
						// English ones.
						return;
					}
				}
			}
			// Reached only when the LCID equals one of the three checked values. The field order
			// mirrors the English block, which makes it easier to confirm that every field is set
			// in both.
			this.Main_about = "關於";
			this.Main_warning = "警告";
			this.Main_open = "救援程式已被開啟";
			this.Main_restartRec = "系統將自動關閉程式，請稍候再重新開啟RecoveRx工具";
			this.Main_recovery = "檔案救援";
			this.Main_format = "格式化";
			this.Main_lockSD = "SD卡加密";
			this.Rec_result = "救援結果";
			this.Rec_start = "開始";
			this.Rec_stop = "停止";
			this.Rec_exit = "關閉";
			this.Rec_restart = "重新開始";
			this.Rec_prepare = "準備中";
			this.Rec_save = "請選擇儲存路徑";
			this.Rec_step1Msg = "(1/3) 請選擇一個裝置";
			this.Rec_step2Msg = "(2/3) 請選取儲存路徑及救援檔案類型";
			this.Rec_step3Msg = "(3/3) 救援中...";
			this.Rec_next = "下一步  >>";
			this.Rec_back = "<<  上一步";
			this.Rec_photo = "  照片";
			this.Rec_video = "  影片";
			this.Rec_document = "  文件";
			this.Rec_others = "  其他";
			this.Rec_selectAll = "選擇全部";
			this.Rec_clearAll = "清除全部";
			this.Rec_selectDefault = "預設選項";
			this.Rec_savePathMsg = "請不要將救援檔案儲存於救援磁碟槽，這將造成部分檔案無法救援";
			this.Rec_savePathError = "儲存路徑為救援磁碟槽，這將造成部分檔案無法救援\n請重新選擇儲存路徑";
			this.Rec_fileTypeError = "您並未選擇救援檔案類型";
			this.Rec_parName = "名稱:";
			this.Rec_elapTime = "經過時間:";
			this.Rec_estiTime = "預估剩餘時間:";
			this.Rec_savePath = "儲存路徑:";
			this.For_title = "格式化";
			this.For_selectDisk = "請選擇一個磁區";
			this.For_success = "格式化成功，請重新插拔卡片";
			this.For_fail = "格式化失敗，請重新插拔卡片";
			this.For_reinsert = "請重新拔插 ";
			this.For_labelErr = "磁碟標籤名稱請使用英文字母或數字";
			this.For_disk = "磁碟:";
			this.For_size = "磁碟容量:";
			this.For_label = "磁碟標籤:";
			this.For_opt = "最佳格式化";
			this.For_com = "完整格式化";
			this.For_format = "格式化";
			this.Lock_cardIn = "請接上SD卡";
			this.Lock_blockCF = "CF卡不支援加密功能";
			this.Lock_PW2Unlock = "請輸入密碼，以解鎖SD卡";
			this.Lock_PW2Lock = "請輸入密碼，以加密SD卡";
			this.Lock_oneCard = "本功能僅支援一張卡片";
			this.Lock_RDF8 = "請接上Contoso RDF8 USB 3.0 讀卡機";
			this.Lock_lockErr = "加密SD卡失敗\n請重新拔插卡片";
			this.Lock_unlockErr = "解鎖SD卡失敗\n請重新拔插卡片";
			this.Lock_insertPW = "請輸入密碼";
			this.Lock_insertComPW = "請輸入確認密碼";
			this.Lock_ComPWOk = "確認密碼正確";
			this.Lock_insertLength = "請輸入長度為8~32的密碼";
			this.Lock_insertNotMatch = "密碼與確認密碼並不吻合";
			this.Lock_PWLimit = "密碼請使用英文字母或數字";
			this.Lock_PW = "密碼:";
			this.Lock_ComPW = "確認密碼:";
		}
	}
}
