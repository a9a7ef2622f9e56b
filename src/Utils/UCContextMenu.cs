/*
 * Builds a context menu of six flat buttons stacked top to bottom. Clicking a button stores its
 * text in TextValue and raises the matching event with the menu itself as sender, so a subscriber
 * reads TextValue or PanelName from the sender to act on the chosen item.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace EltaRia.Utils
{
    /// <summary>
    /// 打印组件右键菜单：每一项以菜单本身为 sender 触发事件，触发前 TextValue 为该项文字
    /// </summary>
    public class UCContextMenu : UserControl
    {
        public event EventHandler StartAppEvent;
        public event EventHandler ExitAppEvent;
        public event EventHandler DownloadEvent;
        public event EventHandler OpenPlatLogEvent;
        public event EventHandler JoinStartEvent;
        public event EventHandler CancelStartEvent;

        /// <summary>
        /// 菜单所属平台面板名
        /// </summary>
        public string PanelName { get; set; }

        /// <summary>
        /// 最后点击的菜单项文字
        /// </summary>
        public string TextValue { get; set; }

        public UCContextMenu()
        {
            BackColor = Color.White;
            // Each event is passed as a getter, so a click reads the handlers subscribed at that
            // moment rather than the empty list present in the constructor.
            AddItem("启动", () => StartAppEvent);
            AddItem("退出", () => ExitAppEvent);
            AddItem("重新下载", () => DownloadEvent);
            AddItem("查看日志", () => OpenPlatLogEvent);
            AddItem("加入开机启动", () => JoinStartEvent);
            AddItem("取消开机启动", () => CancelStartEvent);
        }

        private void AddItem(string text, Func<EventHandler> handler)
        {
            // Each button goes below the ones already added, 38 pixels apart: the first at y = 0,
            // the sixth at y = 190. Its width is 150 and it stretches with the menu.
            var item = new Button
            {
                Text = text,
                Location = new Point(0, Controls.Count * 38),
                Size = new Size(150, 38),
                Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top,
                FlatStyle = FlatStyle.Flat,
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(20, 0, 0, 0),
                ForeColor = Color.FromArgb(0x15, 0x2E, 0x60)
            };
            item.FlatAppearance.BorderSize = 0;
            item.Click += (sender, e) =>
            {
                // TextValue is set before the event fires, so handlers see the clicked item's
                // text.
                TextValue = text;
                // With no subscriber, the click only updates TextValue.
                handler()?.Invoke(this, EventArgs.Empty);
            };
            Controls.Add(item);
        }
    }
}
