/*
 * Holds downloaded text. Assigning Text, including in the constructor, also sets FileType to Text.
 */
namespace Assets.Dranolio.PanDownloadManager
{
    public class PanDownloadedText : PanDownloadedFile
    {
        private string _text;

        public PanDownloadedText(string text)
        {
            Text = text;
        }

        public string Text
        {
            get => _text;
            set
            {
                _text = value;
                FileType = FileTypes.Text;
            }
        }
    }
}
