/*
 * Holds one parsed script line: its text, a command code and a label number. a_CmdStr lists 18
 * command keywords shared by all instances, and disposing does nothing.
 */
using System;

namespace ab2
{
    public class LineData : IDisposable
    {
        

        public string m_str;
        public int m_cmd;   //コマンド
        public int m_label;

        static string[] a_CmdStr = { "label", "jump", "call", "ret", "messagespeed", "fadetime", "visual", "se", "msgclr", "window", "title","bgset","bgm",
                                            "choice","play","goto","fadel","pause"};
        
        public LineData()
        {
        }
        #region IDisposable メンバ
        void ReleaseResources() { }
        protected virtual void Dispose(bool disposing)
        {
        }
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

    }
}
