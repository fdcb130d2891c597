/*
 * Carries an upload URL, a directory and an auto-start flag defaulting to true.
 */
namespace Zenvanor.Web.Upload.Lib
{
    public class UploadOption
    {

        public string Url;
        public string Dir;
        public bool AutoStart = true;
    }
}
