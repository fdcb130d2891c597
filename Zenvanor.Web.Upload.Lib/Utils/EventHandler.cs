using System.Windows;
using System;

namespace Zenvanor.Web.Upload.Lib.Utils
{
    //事件处理程序:可变参数
    public delegate void EventHandler<TSender>(TSender sender, params object[] args);
    //事件处理程序:1个参数
    public delegate void EventHandler<TSender, TArg>(TSender sender, TArg arg);
    //事件处理程序:2个参数
    public delegate void EventHandler<TSender, TArg1, TArg2>(TSender sender, TArg1 arg1, TArg2 arg2);
}
