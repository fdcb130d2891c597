using System;

namespace Zenvanor.Web.Upload.Lib
{

    /// <summary>
    /// 文字本地化
    /// </summary>
    public class Localization
    {

        /// <summary>
        /// 文字配置  0文件名   1状态     2详细原因
        /// </summary>
        public string cancelFailed = "文件 “{0}” {1}失败，请重新{1} ！\n {2} ";

        /// <summary>
        /// 取消文件上传时的提示信息  0是取消操作中的一种 暂停、删除、取消 
        /// </summary>
        public string cancelRemind = "{0}后,已经上传的数据将被清除,确定{0}吗 ?";

        /// <summary>
        /// “所有文件”字符
        /// </summary>
        public string allFile = "所有文件";

        /// <summary>
        /// 文件不匹配时的提示消息  0是文件名
        /// </summary>
        public string fileNotMatche = "文件不匹配,请重新选择文件:{0}";

        /// <summary>
        /// 文件上传时的信息  0是文件上传时间
        /// </summary>
        public string updateTime = "上传时间:{0:yyyy年MM月dd日 HH:mm}";

        /// <summary>
        /// 上传失败
        /// </summary>
        public string checkError = "检测文件错误,上传已停止!";

        /// <summary>
        /// 检测中
        /// </summary>
        public string checking = "检测中...";

        /// <summary>
        /// 传输中   0续传次数 1文件大小 2速度 3平均速度 4剩余多少时间
        /// </summary>
        public string progress = "上传中...  {0}/{1} , {2}/秒      剩余时间: {4}";

        /// <summary>
        /// 上传完毕   0文件大小 1传输大小
        /// </summary>
        public string complete = "上传完毕\t{1}";

        /// <summary>
        /// Ready to upload
        /// </summary>
        public string start = "开始上传";

        /// <summary>
        /// 等待上传
        /// </summary>
        public string waitting = "等待上传...";

        /// <summary>
        /// 继续的按钮
        /// </summary>
        public string button_continue = "继续";

        /// <summary>
        /// 暂停的按钮
        /// </summary>
        public string button_suspend = "暂停";

        /// <summary>
        /// 取消的按钮
        /// </summary>
        public string button_cancel = "取消";

        /// <summary>
        /// 删除的按钮
        /// </summary>
        public string button_delete = "删除";

        /// <summary>
        /// 删除后的提示
        /// </summary>
        public string deleteSuccess = "已删除";

        /// <summary>
        /// 断点续传的按钮
        /// </summary>
        public string button_breakupload = "续传";

        /// <summary>
        /// 秒
        /// </summary>
        public string second = "秒";

        /// <summary>
        /// 分钟
        /// </summary>
        public string minute = "分";

        /// <summary>
        /// 小时
        /// </summary>
        public string hour = "小时";

        /// <summary>
        /// 天
        /// </summary>
        public string day = "天";

        /// <summary>
        /// 未知
        /// </summary>
        public string unknow = "未知";

        /// <summary>
        /// 控件标题字符
        /// </summary>
        public string controltitle = "上传文件";

        /// <summary>
        /// Picks one unit by range: under 60 is seconds, under 3600 is minutes, under 120 days is
        /// hours, and anything longer is days. Each rounds up: 7200 gives "2小时" and 3599 gives "60分".
        /// The unit words come from this instance's fields, so changing them changes the output.
        /// </summary>
        public string FormatTimespan(long second)
        {
            // Negative input falls into this branch and is shown as negative seconds.
            if (second < 60)
                return second + this.second;
            else if (second < 3600)
                return (int)Math.Ceiling((double)second / 60) + minute;
            else if (second < 86400 * 120)
                return (int)Math.Ceiling((double)second / 3600) + hour;
            else
                return (int)Math.Ceiling((double)second / 86400) + day;
        }

    }
}
