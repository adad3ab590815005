/*
 * Shows a vertical menu of text choices and reports which one the user picks. Init loads the
 * highlighted and normal background textures and centers them in an 800-pixel width. Each SetWord
 * adds a rendered text texture, its label and a hit rectangle, then re-spaces all rectangles
 * evenly between m_ys and m_ye. Exec reads mouse, then joypad, input each frame and returns the
 * chosen index or -1. Draw highlights the index Exec left in m_mslct, and GetLabel turns an index
 * into the label passed to SetWord.
 */
using System;
using Yanesdk.Draw;

namespace ab2
{
    public class BranchSelect : IDisposable
    {
        #region メンバ変数
        GlTexture m_wordbg_on;
        GlTexture m_wordbg_off;
        System.Collections.Generic.List<GlTexture> l_word_tex;
        System.Collections.Generic.List<Rect> l_collision;
        System.Collections.Generic.List<int> l_num;
        const int C_DISABLE = -1;
        int m_x;
        int m_ys;
        int m_ye;
        /// <summary>
        /// Highlighted index for Draw; -1 means none.
        /// </summary>
        int m_mslct;
        /// <summary>
        /// Joypad cursor index; -1 until the user first moves it or hovers a choice.
        /// </summary>
        int m_cslct;
        #endregion

        #region Public メソッド
        public BranchSelect()
        {
            m_wordbg_on = new GlTexture();
            m_wordbg_off = new GlTexture();
            l_word_tex = new System.Collections.Generic.List<GlTexture>();
            l_collision = new System.Collections.Generic.List<Rect>();
            l_num = new System.Collections.Generic.List<int>();
            m_mslct = -1;
            m_cslct = -1;
        }
        public void Init(string on, string Off)
        {
            m_wordbg_on.Load(on);
            m_wordbg_off.Load(Off);
            // Example: a 400-wide background gives m_x 200. Init also resets the vertical range,
            // so SetYPos must come after it.
            m_x = (int)(((double)800 - m_wordbg_off.Width) * 0.5);
            m_ys = 0;
            m_ye = 600;
        }
        public void SetWord(string str, int label)
        {
            GlTexture tex = new GlTexture();
            CDrawString.MakeStringTexture( tex, str);
            this.l_word_tex.Add(tex);
            this.l_collision.Add(new Rect());
            this.l_num.Add(label);
            int num = l_word_tex.Count;
            // Example: with m_ys 0 and m_ye 600, two words sit at 200 and 400, and three at 150,
            // 300 and 450.
            int gap = (m_ye - m_ys) / (num + 1);
            float px = m_x;
            float right;
            right = px + m_wordbg_off.Width;
            float h;
            h = m_wordbg_off.Height;
            int i;
            for (i = 0; i < num; i++)
            {
                float pos_wk = m_ys + gap * (i + 1);
                l_collision[i].SetRect(px, pos_wk, right, pos_wk + h);
            }
        }
        public int Exec()
        {
            int i;
            int num;
            float mouse_x = CMouseInput.Get().PosX();
            float mouse_y = CMouseInput.Get().PosY();
            this.m_mslct = -1;
            num = l_collision.Count;
            for (i = 0; i < num; i++)
            {
                // Hover takes precedence over the pad: pressing L returns the hovered index;
                // otherwise the pad cursor moves onto it and -1 is returned.
                if(l_collision[i].IsIn(mouse_x, mouse_y))
                {
                    this.m_mslct = i;
                    if (CMouseInput.Get().Press(MB.L))
                    {
                        return m_mslct;
                    }
                    else
                    {
                        this.m_cslct = m_mslct;
                        return -1;
                    }
                }
            }
            if (CAb2System.GetJoyPad(0).Press(PB.U))
            {
                // The first U or D press with no cursor selects index 0; later presses wrap at
                // both ends.
                if (m_cslct < 0)
                {
                    m_cslct = 0;
                }
                else
                {
                    m_cslct = m_cslct - 1;
                    if (m_cslct < 0)
                    {
                        m_cslct = num - 1;
                    }
                }
            }
            else if (CAb2System.GetJoyPad(0).Press(PB.D))
            {
                if (m_cslct < 0)
                {
                    m_cslct = 0;
                }
                else
                {
                    m_cslct = m_cslct + 1;
                    if (m_cslct >= num)
                    {
                        m_cslct = 0;
                    }
                }
            }
            // B0 returns the cursor, which is still -1 if nothing has been chosen yet.
            if (CAb2System.GetJoyPad(0).Press(PB.B0))
            {
                return m_cslct;
            }
            // Without hover, the highlight follows the pad cursor.
            m_mslct = m_cslct;

            return -1;
        }
        public void Draw()
        {
            int i,x,y;
            int num = l_word_tex.Count;
            int gap = (m_ye - m_ys) / (num + 1);
            for (i = 0; i < num; i++)
            {
                int pos_wk;
                pos_wk = m_ys + gap * (i + 1);
                if (i == m_mslct)
                {
                    DrawTask.Draw(m_wordbg_on, m_x, pos_wk, Prio.WINDOW_00);
                }
                else
                {
                    DrawTask.Draw(m_wordbg_off, m_x, pos_wk, Prio.WINDOW_00);
                }
                
                // Equals m_x + (background width − text width)/2, which centers the text; for
                // example, widths 400 and 300 give m_x + 50.
                x = m_x - (int)(((double)m_wordbg_off.Width - l_word_tex[i].Width) * -0.5);
                y = (int)(((double)m_wordbg_off.Height - l_word_tex[i].Height) * 0.5) + pos_wk;

                DrawTask.Draw(l_word_tex[i], x, y, Prio.MESSAGE_00);
            }
        }
        /// <summary>
        /// Drops the choices and the selection but keeps the background textures for reuse.
        /// </summary>
        public void Clear()
        {
            int num = l_word_tex.Count;
            int i;
            for (i = 0; i < num; i++)
            {
                l_word_tex[i].Release();
            }
            this.l_word_tex.Clear();
            this.l_collision.Clear();
            this.l_num.Clear();
            m_mslct = -1;
            m_cslct = -1;
        }
        /// <summary>
        /// Out-of-range indices, including Exec's -1, give label 0.
        /// </summary>
        public int GetLabel(int n)
        {
            if (n < 0 || n >= l_num.Count)
            {
                return 0;
            }
            return l_num[n];
        }
        /// <summary>
        /// Call before SetWord: hit rectangles are laid out only when a word is added, while Draw
        /// recomputes positions on every call.
        /// </summary>
        public void SetYPos(int ys, int ye)
        {
            m_ys = ys;
            m_ye = ye;
        }
        #endregion

        #region IDisposable メンバ
        void ReleaseResources()
        {
            this.m_wordbg_on.Release();
            this.m_wordbg_off.Release();
            {
                int num = l_word_tex.Count;
                int i;
                for(i = 0; i < num; ++i)
                {
                    l_word_tex[i].Release();
                }
                this.l_word_tex.Clear();
            }
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ReleaseResources();
            }
        }
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
