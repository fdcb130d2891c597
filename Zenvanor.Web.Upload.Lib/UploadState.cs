namespace Zenvanor.Web.Upload.Lib
{
    /// <summary>
    /// 单文件的上传状态
    /// </summary>
    public enum UploadState
    {

        /// <summary>
        /// 等待上传
        /// </summary>
        Waitting = 0x00000001,

        /// <summary>
        /// 检测
        /// </summary>
        Checking = 0x00000002,

        /// <summary>
        /// 上传中
        /// </summary>
        Uploading = 0x00000004,

        /// <summary>
        /// 暂停
        /// </summary>
        Pause = 0x00000008,

        /// <summary>
        /// 终止
        /// </summary>
        Stop = 0x00000010,

        /// <summary>
        /// 完成
        /// </summary>
        Complete = 0x0000020
    }
}
