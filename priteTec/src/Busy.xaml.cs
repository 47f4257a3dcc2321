namespace priteTec
{
    /// <summary>
    /// The busy page shown while the bus starts and a firmware update runs. Its setters are called
    /// from worker threads, so they marshal to the UI thread.
    /// </summary>
    public partial class Busy : ViewBase
    {
        public Busy(string info)
        {
            InitializeComponent();
            lblInfo.Text = info;
        }

        public void setInfo(string info)
        {
            Utils.RunOnUIThread(() => lblInfo.Text = info);
        }

        public void setProgress(int progress)
        {
            Utils.RunOnUIThread(() => prgProgress.Value = progress);
        }

        public void setProgressText(string text)
        {
            Utils.RunOnUIThread(() => lblProgressText.Text = text);
        }
    }
}
