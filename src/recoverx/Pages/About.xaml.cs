/*
 * Reads the executing assembly's four-part version and shows a trimmed form of it in versionText
 * when the control is built. Clicking the license element opens the license text file that sits
 * beside the assembly in Notepad.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Input;


namespace recoverx.Pages
{
    /// <summary>
    /// About.xaml 的互動邏輯
    /// </summary>
    public partial class About : UserControl
    {
        public string appVersion { get; set; }
        string curToolVer;
        public About()
        {
            InitializeComponent();
            getAppVersion();
        }

        private void getAppVersion()
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            appVersion = version.ToString();

            //get version
            curToolVer = appVersion.Substring(0, appVersion.LastIndexOf('.'));
            string ver_to_show = appVersion.Substring(0, appVersion.LastIndexOf('.'));
            int last_num = int.Parse(ver_to_show.Substring(ver_to_show.LastIndexOf('.') + 1));
            if (last_num == 0)
            {
                ver_to_show = ver_to_show.Substring(0, ver_to_show.LastIndexOf('.'));
            }
            versionText.Text = ver_to_show;
        }

        private void License_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Takes the assembly's folder by cutting its full path at the last backslash.
            string prg_path = Assembly.GetExecutingAssembly().Location.Substring(0, Assembly.GetExecutingAssembly().Location.LastIndexOf("\\"));
            string strlicensepath = prg_path + @"\Licensed-RecoveRxWin.txt";
            using (System.Diagnostics.Process txtproc = new System.Diagnostics.Process { StartInfo = { FileName = @"notepad.EXE", Arguments = strlicensepath } })
            {
                txtproc.Start();
            }
        }
    }
}
