/*
 * Holds a file's name and length; both properties are ScriptableMember, so browser script can read
 * and set them.
 */
namespace Zenvanor.Web.Upload.Lite
{
    using System.Windows.Browser;

    public class File
    {
        [ScriptableMember]
        public string Name { get; set; }

        [ScriptableMember]
        public long Length { get; set; }

        public File(string name, long length)
        {
            this.Name = name;
            this.Length = length;
        }
    }
}
