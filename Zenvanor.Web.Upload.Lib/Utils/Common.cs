namespace Zenvanor.Web.Upload.Lib.Utils
{
    public class Common
    {
        /// <summary>
        /// 将数值类型的文件大小格式化为带单位的字符串
        /// </summary>
        /// <param name="length">字段大小</param>
        /// <returns></returns>
        public static string SizeFormat(long length)
        {
            // Zero and negative sizes both show "0KB".
            if (length < 1) return "0KB";
            // Sizes 1 to 199 bytes show "0.1KB" rather than rounding down to nothing.
            if (length < 200) return "0.1KB";
            // "0.#" keeps the leading zero and drops trailing zeros: 512 gives "0.5KB", 1024 gives "1KB".
            if (length < 1048576) return string.Format("{0:0.#}KB", (length / 1024D));
            if (length < 1073741824) return string.Format("{0:#.#}M", (length / 1048576.0000D));
            return string.Format("{0:#.##}G", (length / 1073741824.0000D));
        }

    }
}
