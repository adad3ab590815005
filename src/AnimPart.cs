/*
 * Plays one motion of an AnimFileData. SetAnim decodes the motion's packed block into a frame list
 * (source rectangle, offsets, duration) and six keyframed parameter tracks. Exec advances the
 * frame and each track from CAb2System's timer and interpolates every track's current value, and
 * Draw sends those values, plus a caller's DrawValue, to DrawTask. Timing is kept as absolute
 * timer stamps: Pause records when it stopped, and Play shifts every stamp forward by the paused
 * span. Tracks feed drawing by index: 0 and 1 offset x and y, 2 adds to rad, 3 is alpha, 4 scales,
 * 5 adds to priority.
 */
using System;
using Yanesdk.Draw;

namespace ab2
{
    public class AnimPart : IDisposable
    {
        #region メンバ変数
        public GlTexture p_tex;
        public AnimFileData p_file;
        /// <summary>
        /// Frame cursor: num frames, the rewind index to wrap to, the current index count and the
        /// stamp at which the current frame started.
        /// </summary>
        public readonly AnimInfo s_if_rect = new AnimInfo();
        public AnimRect[] a_rect;
        public AnimControl[] a_param;
        public int id;
        public int bx;
        public int by;
        /// <summary>
        /// Stamp of the latest Pause; Play measures the paused span from it.
        /// </summary>
        public int m_pause_time;
        public bool b_pause;
        public int m_start_time;
        /// <summary>
        /// Motion length in timer units, read from the motion header. A value of 0 or less means no
        /// end: it disables the end checks and makes GetNowRate return -1.
        /// </summary>
        public int m_play_time;
        public int m_no;
        /// <summary>
        /// Scroll speed for Draw's v.alpha == -1 mode, in texture pixels per 1000 timer units;
        /// SetAnim resets it to 0.
        /// </summary>
        public int m_scroll;
        public readonly DrawValue s_value = new DrawValue();
        #endregion
        #region Public メソッド
        /// <summary>
        /// Builds one-frame, one-key placeholders so the arrays exist before the first SetAnim,
        /// which disposes and resizes them.
        /// </summary>
        public AnimPart( AnimFileData file, int ID, int x, int y, Rect r, int p, bool pause )
        {
            int i;
            
            s_if_rect.num = 1;
            this.a_rect = new AnimRect[ 1 ];	//コンストラクタで取り合えず動くように
            this.a_param = new AnimControl[ 6 ];
            
            for( i = 0; i < 6 ; i++ )
            {
                this.a_param[ i ] = new AnimControl();
                this.a_param[ i ].info.num = 1;
                this.a_param[ i ].info.count = 0;
                this.a_param[ i ].a_pf = new AnimParamF[this.a_param[ i ].info.num];
            
                int n;
                for( n = 0; n < this.a_param[ i ].info.num ; n++ )
                {
                    this.a_param[ i ].a_pf[ n ] = new AnimParamF();
                }
            }
       
            this.p_tex = new GlTexture();
            this.p_file = file;
            this.id = ID;
            s_value.x = 0;
            s_value.y = 0;
            s_value.rad = 0;
            s_value.alpha = 255;
            s_value.rate = 1.0f;
            s_value.prio = 0;
            this.bx = 0;
            this.by = 0;
            this.b_pause = pause;
            // A part created paused stamps the current time, so a later Play excludes the time
            // before it.
            if( pause )
            {
                this.m_pause_time = CAb2System.GetTimer().Time;
            }
            else
            {
                this.m_pause_time = 0;
            }
            this.p_tex.SetSurface( this.p_file.GetSurface() );
        }
        public void SetAnim(int no)
        {
            //モーションデータの取得
            unsafe
            {
                int i;

                this.p_tex.SetSurface(this.p_file.GetSurface());

                // Motion layout in 32-bit words: a header of frame count, rewind index and play
                // time; then, per frame, four floats for the rectangle and ints ofsx, ofsy, time
                // (7 words); then six tracks, each a count and rewind index followed, per key, by
                // a float value, an int time and an int type. Example: 2 frames occupy words 3 to
                // 16, so the first track starts at word 17.
                int* pFram = (int*)p_file.GetAnimData(no);

                //枠情報取得
                for (i = 0; i < s_if_rect.num; ++i)
                {
                    if (a_rect[i] != null)
                    {
                        a_rect[i].Dispose();
                    }
                }
                s_if_rect.num = *(pFram++);
                s_if_rect.rewind = *(pFram++);
                m_play_time = *(pFram++);
                s_if_rect.count = 0;
                s_if_rect.p_count = 0;
                s_if_rect.time = CAb2System.GetTimer().Time;
                m_start_time = CAb2System.GetTimer().Time;

                // Resize keeps the array object, but the loop below replaces every slot with a new
                // frame.
                Array.Resize(ref this.a_rect, s_if_rect.num);
                float* pfFram = (float*)(pFram);
                for (i = 0; i < s_if_rect.num; ++i)
                {
                    this.a_rect[i] = new AnimRect();
                    
                    this.a_rect[i].rect.SetRect(*(pfFram), *(pfFram + 1), *(pfFram + 2), *(pfFram + 3));
                    pfFram += 4;

                    this.a_rect[i].ofsx = *(int*)pfFram;
                    pfFram++;
                    this.a_rect[i].ofsy = *(int*)pfFram;
                    pfFram++;
                    this.a_rect[i].time = *(int*)pfFram;
                    pfFram++;
                }

                //パラメータ情報取得
                int* pInt = (int*)(pfFram);
                int j;
                for (j = 0; j < 6; j++)
                {
                    int k;

                    // The old keys are disposed before their count is overwritten, since that
                    // count bounds this loop.
                    for (k = 0; k < this.a_param[j].info.num; ++k)
                    {
                        this.a_param[j].a_pf[k].Dispose();
                    }
                    this.a_param[j].info.num = *(pInt++);
                    this.a_param[j].info.rewind = *(pInt++);
                    this.a_param[j].info.count = 0;
                    this.a_param[j].info.p_count = 0;
                    this.a_param[j].info.time = CAb2System.GetTimer().Time;
                    Array.Resize(ref this.a_param[j].a_pf, this.a_param[j].info.num);
                    for (k = 0; k < this.a_param[j].info.num; k++)
                    {
                        this.a_param[j].a_pf[k] = new AnimParamF();

                        this.a_param[j].a_pf[k].param = *(float*)(pInt++);
                        this.a_param[j].a_pf[k].time = *(pInt++);
                        this.a_param[j].a_pf[k].type = *(pInt++);
                    }

                    a_param[j].info.n_param = a_param[j].a_pf[0].param;
                    a_param[j].info.p_param = a_param[j].info.n_param;
                }
                
            }
            // Runs one Exec with the pause lifted so frame and track values are computed for the
            // new motion even when the part is paused, then restores the pause flag.
            bool b_was_paused = this.b_pause;
            this.b_pause = false;
            this.Exec();
            this.b_pause = b_was_paused;
            this.m_no = no;
            this.m_scroll = 0;
        }
        public bool Exec()
        {
            if (b_pause)
            {
                return true;
            }
            int i;
            int time;
            
            time = CAb2System.GetTimer().Time - this.s_if_rect.time;
            
            // Once play time plus 1000 has passed, the part stops updating entirely; between play
            // time and that limit it still updates, but the check at the end reports false.
            if (m_play_time > 0)
            {
                if (CAb2System.GetTimer().Time - m_start_time > (m_play_time + 1000))
                {
                    return false;
                }
            }
            
            // Advances at most one frame per call, and the new stamp keeps the overshoot. With a
            // 100-unit frame seen after 130 units, the stamp becomes now − 30, so the next frame
            // is already 30 into its time.
            if (time > this.a_rect[this.s_if_rect.count].time)
            {
                s_if_rect.time = CAb2System.GetTimer().Time;
                s_if_rect.time = a_rect[s_if_rect.count].time - time + s_if_rect.time;

                s_if_rect.count++;


                // Past the last frame, play loops from the rewind index rather than from 0.
                if (s_if_rect.count >= s_if_rect.num)
                {
                    s_if_rect.count = s_if_rect.rewind;
                }
            }
        

            for (i = 0; i < 6; i++)
            {
                AnimControl control = this.a_param[i];
                AnimInfo info = control.info;
                
                time = CAb2System.GetTimer().Time - info.time;
                // Same overshoot-keeping step as the frames, per track; the value reached so far
                // becomes the previous value p_param.
                if (time > control.a_pf[info.count].time)
                {
                    info.time = CAb2System.GetTimer().Time;
                    info.time = control.a_pf[info.count].time - time + info.time;

                    info.p_count = info.count;
                    info.count++;
                    info.p_param = info.n_param;

					if (info.count >= info.num)
					{
						info.count = info.rewind;
					}

                    // Keys with a time of 0 or less are passed through at once, and their value
                    // becomes the start of the next interpolation.
                    while (control.a_pf[info.count].time <= 0)
                    {
                        info.p_count = info.count;
                        info.count++;
                        info.p_param = control.a_pf[info.p_count].param;

                        if (info.count >= info.num)
                        {
                            info.count = info.rewind;
                        }
                    }
                }

                AnimParamF[] pf = control.a_pf;
                AnimParamF pafm = pf[info.count];

                if (pafm.type == 0)
                {
                    info.n_param = pafm.param;
                }
                else
                {
                    // work is the fraction, 0 to 1, of the current key's time that has elapsed;
                    // the value moves from the previous key's value tf by the difference wf. A key
                    // time of 0 leaves work at 0.
                    float work = 0;
                    float tf = pf[info.p_count].param;
                    float wf = (float)(pafm.param - tf);
                    int ani_time = CAb2System.GetTimer().Time - info.time;
                    int tt = pafm.time;
                    if (tt != 0)
                    {
                        work = (float)ani_time / (float)tt;
                    }

                    // Example with tf 10, key value 30 and work 0.25: type 1 gives 15, type 2
                    // gives 11.25 and type 3 gives 20.
                    switch (pafm.type)
                    {
                        case 1:	// 等速(等加算)
                            a_param[i].info.n_param = work * wf + tf;
                            break;
                        case 2:	// 等加速
                            a_param[i].info.n_param = work * work * wf + tf;
                            break;
                        case 3:
                            float ww = (float)Math.Sqrt(work);
                            this.a_param[i].info.n_param = ww * wf + tf;
                            break;
                        // Type 4 swings to tf + wf and back to tf; type 5 goes to tf + wf, then tf
                        // − wf, and returns. Types 6 and 7 start at tf + wf: 6 ends at tf − wf,
                        // while 7 returns to tf + wf.
                        case 4:
                            float zw = (float)Math.Sin(work * Math.PI);
                            this.a_param[i].info.n_param = zw * wf + tf;
                            break;
                        case 5:
                            float xw = (float)Math.Sin(work * Math.PI * 2);
                            this.a_param[i].info.n_param = xw * wf + tf;
                            break;
                        case 6:
                            float yw = (float)Math.Cos(work * Math.PI);
                            this.a_param[i].info.n_param = yw * wf + tf;
                            break;
                        case 7:
                            float v = (float)Math.Cos(work * Math.PI * 2);
                            this.a_param[i].info.n_param = v * wf + tf;
                            break;
                    }
                }
            }
            // With a nonzero track 2 the pivot is the current frame's center; for example, a
            // rectangle 64 wide and 32 tall gives bx 32 and by 16.
            if (this.a_param[2].info.n_param != 0)
            {
                
                AnimInfo part = this.s_if_rect;
                AnimRect[] a_r = this.a_rect;
                this.bx = (int)((double)((a_r[part.count].rect.Right) - (a_r[part.count].rect.Left)) * 0.5);
                this.by = (int)((double)((a_r[part.count].rect.Bottom) - (a_r[part.count].rect.Top)) * 0.5);
            }
            // Reports the end once play time has passed, after this call's values have been
            // computed.
            if (m_play_time > 0)
            {
                if (CAb2System.GetTimer().Time - m_start_time > m_play_time)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// A v.alpha of -1 selects an unrotated draw sized from the texture, with optional
        /// horizontal scroll. Any other value draws the current frame rotated and scaled about bx,
        /// by, with track 3 multiplied by v.alpha/255.
        /// </summary>
        public void Draw(DrawValue v)
        {
            if (v.alpha == -1)
            {
                Size size;
                Rect r;
                // Width scales by v.rate only, height by track 4 times v.rate, and y is lifted by
                // half the height.
                float Cx = p_tex.Width * v.rate;
                float rate_y = a_param[4].info.n_param * v.rate;
                float Cy = p_tex.Height * rate_y;
                size = new Size(Cx, Cy);

                if (m_scroll == 0)
                {
                    AnimControl[] param = a_param;
                    DrawValue value = s_value;
                    AnimRect rect = a_rect[s_if_rect.count];

                    DrawTask.Draw(p_tex,
                                         (int)param[0].info.n_param + rect.ofsx + value.x + v.x,
                                         (int)param[1].info.n_param + rect.ofsy + value.y + v.y - (int)(Cy * 0.5),
                                         rect.rect,
                                         size,
                                         (Prio)((int)param[5].info.n_param + value.prio + v.prio),
                                         (int)param[3].info.n_param);
                }
                else
                {
                    int time;
                    int x_pos;
                    time = CAb2System.GetTimer().Time - s_if_rect.time;

                    // The scroll offset wraps into the texture width. Example: m_scroll 50 after
                    // 3000 units gives 150, which in a 128-wide texture is 22; −150 gives −22,
                    // moved to 106.
                    x_pos = (int)((float)m_scroll/1000 * (float)time) % (int)p_tex.Width;
                    if (x_pos < 0)
                    {
                        x_pos = (int)p_tex.Width + x_pos;
                    }
                    r = a_rect[s_if_rect.count].rect;
                    float lx = x_pos;
                    // Right-hand piece, from the scroll offset to the frame's right edge; its
                    // width below ignores the rate.
                    r = new Rect(lx, r.Top, r.Right, r.Bottom);

                    size.Cx = p_tex.Width - lx;   //X方向の表示ピクセル座標


                    AnimControl[] param = a_param;
                    DrawValue value = s_value;
                    AnimRect rect = a_rect[s_if_rect.count];
                    int off = (int)(Cy * 0.5);

                    DrawTask.Draw(p_tex,
                                (int)param[0].info.n_param + rect.ofsx + value.x + v.x,
                                (int)param[1].info.n_param + rect.ofsy + value.y + v.y - off,
                                r,
                                 size,
                                (Prio)((int)param[5].info.n_param + value.prio + v.prio),
                                (int)param[3].info.n_param);


                    //描画部分の左側を描く

                    Rect rr = new Rect(0.0f, r.Top, r.Left, r.Bottom );
                    // Left-hand piece, from 0 to the scroll offset, drawn just right of the first
                    // piece so the two form a continuous strip.
                    Size s = new Size( (float)x_pos, size.Cy);

                    DrawTask.Draw(p_tex,
                                (int)param[0].info.n_param + (int)size.Cx + rect.ofsx + value.x + v.x,
                                (int)param[1].info.n_param + rect.ofsy + value.y + v.y - off,
                                rr,
                                s,
                                (Prio)((int)param[5].info.n_param + value.prio + v.prio),
                                (int)param[3].info.n_param);

                }
            }
            else
            {
                AnimControl[] param = a_param;
                DrawValue value = s_value;
                // The scale combines track 4, the caller's rate and this part's own rate, and the
                // frame offsets are multiplied by it.
                float rate = param[4].info.n_param * v.rate * value.rate;
                AnimRect rect = a_rect[s_if_rect.count];

                DrawTask.Draw(p_tex,
                                     (int)param[0].info.n_param + (int)(rect.ofsx * rate) + value.x + v.x,
                                     (int)param[1].info.n_param + (int)(rect.ofsy * rate) + value.y + v.y,
                                     rect.rect,
                                     (int)param[2].info.n_param + value.rad,
                                     rate,
                                     bx, by,
                                     (Prio)((int)param[5].info.n_param + value.prio + v.prio),
                                     (int)(param[3].info.n_param * ((float)v.alpha / 255)));
            }
        }
        /// <summary>
        /// Shifts every stamp by the paused span, so elapsed times continue where they left off;
        /// for example, paused at 1000 and resumed at 1500 moves each stamp by 500. Does nothing if
        /// not paused.
        /// </summary>
        public void Play()
        {
            int time;
            int i;
            if (b_pause)
            {
                time = CAb2System.GetTimer().Time - m_pause_time;
                this.s_if_rect.time = this.s_if_rect.time + time;
                this.m_start_time = this.m_start_time + time;
                for (i = 0; i < 6; ++i)
                {
                    a_param[i].info.time = a_param[i].info.time + time;
                }
                this.b_pause = false;
            }
        }
        public void Pause()
        {
            this.m_pause_time = CAb2System.GetTimer().Time;
            this.b_pause = true;
        }
        public void ReWind()
        {
            this.SetAnim(this.m_no);
        }
        public bool IsEnd()
        {
            if (b_pause)
            {
                return false;
            }

            if (m_play_time > 0)
            {
                if (CAb2System.GetTimer().Time - m_start_time > m_play_time)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Fraction of play time elapsed; for example, 750 of 1500 gives 0.5. It keeps rising past
        /// 1 after the end, and is -1 without a play time.
        /// </summary>
        public float GetNowRate()
        {
            if (m_play_time <= 0)
            {
                return -1;
            }
            float elapsed = CAb2System.GetTimer().Time - m_start_time;

            return elapsed / (float)m_play_time;
        }
        /// <summary>
        /// Anchor point of the current frame: the frame offset scaled as in Draw, plus tracks 0 and
        /// 1 and this part's position; v.x and v.y are not added.
        /// </summary>
        public unsafe void GetSpotOff(int* x, int* y, DrawValue v)
        {
            float rate;
            AnimControl[] param = a_param;
            DrawValue value = s_value;
            rate = param[4].info.n_param * v.rate * value.rate;

            (*x) = (int)(a_rect[s_if_rect.count].ofsx * rate) + (int)param[0].info.n_param + value.x;
            (*y) = (int)(a_rect[s_if_rect.count].ofsy * rate) + (int)a_param[1].info.n_param + s_value.y;
        }
        public void SetScroll(int s)
        {
            m_scroll = s;
        }
        #endregion

        #region IDisposable メンバ
        /// <summary>
        /// Disposes the frames, the track keys and the texture, then drops the arrays.
        /// </summary>
        void ReleaseResources()
        {
            {
                foreach (AnimRect item in this.a_rect)
                {
                    if (item != null)
                    {
                        item.Dispose();
                    }
                }
                this.a_rect = null;
            }
            {
                foreach (AnimControl item in this.a_param)
                {
                    {
                        foreach (AnimParamF lItem in item.a_pf)
                        {
                            lItem.Dispose();
                        }
                        item.a_pf = null;
                    }
                }
                this.a_param = null;
            }
            this.p_tex.Release();
            this.p_tex.Dispose();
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
