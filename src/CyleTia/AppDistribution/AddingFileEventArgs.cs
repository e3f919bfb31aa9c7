namespace CyleTia.AppDistribution
{
    /// <summary>
    /// Event argument to be used with <see cref="ICyleTiaDistributor.AddingFile"/>.
    /// </summary>
    public class AddingFileEventArgs : System.EventArgs
    {
        public string Filename;
        public bool Skip;

        public AddingFileEventArgs(string filename)
        {
            this.Filename = filename;
        }
    }
}
