/*
 * Runs a sprite particle system on OpenGL: generators emit textured quads with randomized
 * position, speed, rotation and scale, and one controller per priority advances, culls and draws
 * its quads. ParticleCtrl.Create builds a ParticleGenerate and keeps it in one static list. Each
 * controller's Task runs every generator's Exec, which emits by interval through Add into the
 * controller picked by the generator's priority. Task then steps its own particles by elapsed
 * seconds, and removes each one whose Exec returns its generator id, decrementing that generator's
 * count. A generator marked dead is disposed once its count reaches zero. Particles share their
 * generator's texture and quad buffers, but animated ones copy the texture coordinates, and
 * CallParticleDraw has DrawTask call ParticleCtrl.Draw, which sets projection and depth state and
 * draws particles sorted by z.
 */
#region 使用するライブラリ

using System.Runtime.InteropServices;
using Yanesdk.Draw;

#endregion

namespace ab2
{
    /// <summary>
    /// 描画要素クラス
    /// </summary>
    public class Particle : System.IDisposable
    {
        /// <summary>
        /// 消滅判定用
        /// </summary>
        private const int OFFX = 400, OFFY = 300;
        /// <summary>
        /// LIMIT is the margin in pixels beyond the 800x600 screen that SetOutLimit uses for the
        /// orthographic cull box.
        /// </summary>
        private const int LIMIT = 100;
        /// <summary>
        /// These cull bounds are shared by every particle and written only by SetOutLimit. In Exec,
        /// an x outside outl..outr or a y outside outt..outb removes a particle. The ParticleCtrl
        /// static constructor sets them before any particle exists.
        /// </summary>
        private static int outl, outr, outt, outb;

        /// <summary>
        /// A particle of generator id, drawn with the generator's image and quad buffers (shared,
        /// not freed here); unscaled, nothing moving, the whole image one frame wide.
        /// </summary>
        public unsafe Particle(int id, GlTexture t, float* vtx, uint* idx, float* tex)
        {
            // Each particle owns its eight Axis3 vectors and disposes them in Dispose. Scale
            // starts at 1, so a particle with nothing set is drawn at image size and passes the
            // scale cull in Exec.
            pos = new Axis3();
            pos_s = new Axis3();
            pos_a = new Axis3();
            angle = new Axis3();
            angle_s = new Axis3();
            scale = new Axis3(1f, 1f, 1f);
            scale_s = new Axis3();
            scale_a = new Axis3();
            p_tex = t;
            m_g_id = id;
            // Birth tick; Exec measures the SetTimeLimit lifetime from here.
            m_time = CAb2System.GetTimer().Time;
            // The three buffers belong to the generator and the particle only points at them, so
            // they must stay allocated while the particle is drawn.
            a_vtx = vtx;
            a_idx = idx;
            a_tex = tex;
            // Width of one animation frame in texture-coordinate units; SetAnimCount divides it by
            // the frame count.
            m_w = t.Width;
            // Visible by default. SetDrawFlag(false) keeps the particle moving and ageing in Exec
            // but skips its Draw.
            b_draw = true;
        }

        /// <summary>
        /// 設定関数
        /// </summary>
        #region SetPos
        public void SetPos(Axis3 p)
        {
            // Turns screen-pixel input (y down) into world coordinates. The branch taken must
            // match the projection that ParticleCtrl.Draw sets for the same mode.
            if (ParticleCtrl.GetPerspective())
            { /// 透視投影なら座標変換
                // The perspective view is centred on the origin. With zero offsets, screen
                // (400,300) becomes (0,0), and (500,100) becomes (100,200) because y is flipped
                // about 300.
                pos.x = (float)((p.x - OFFX) + ParticleCtrl.offset_x);
                pos.y = (float)(OFFY - p.y - ParticleCtrl.offset_y);
                pos.z = p.z;
            }
            else
            { /// 正射投影なら座標変換
                // The orthographic view spans 0..800 by 0..600 with y up, so y is flipped about
                // 600. Screen y 100 with zero offset becomes 500.
                pos.x = (float)(p.x + ParticleCtrl.offset_x);
                pos.y = (float)(600 - (p.y + ParticleCtrl.offset_y));
                pos.z = p.z;
            }
        }
        #endregion

        #region Speed,Accele,Angle,AglSpd,Scale,SclSpd,SclAccele
        /// <summary>
        /// Speed and acceleration negate y because input is in screen terms, where y grows
        /// downward, while world y grows upward. Angle and scale values are copied unchanged.
        /// </summary>
        public void SetSpeed(Axis3 s) { pos_s.x = s.x; pos_s.y = -s.y; pos_s.z = s.z; }
        public void SetAccel(Axis3 a) { pos_a.x = a.x; pos_a.y = -a.y; pos_a.z = a.z; }
        public void SetAngle(Axis3 a) { angle.x = a.x; angle.y = a.y; angle.z = a.z; }
        public void SetAglSpd(Axis3 a) { angle_s.x = a.x; angle_s.y = a.y; angle_s.z = a.z; }
        public void SetScale(Axis3 a) { scale.x = a.x; scale.y = a.y; scale.z = a.z; }
        public void SetSclSpd(Axis3 a) { scale_s.x = a.x; scale_s.y = a.y; scale_s.z = a.z; }
        public void SetSclAccele(Axis3 a) { scale_a.x = a.x; scale_a.y = a.y; scale_a.z = a.z; }
        #endregion

        #region SetBlend,SetAnimIntvl,SetHorizonRev,SetTimeLimit,SetDrawFlag,SetAnimLoop,SetOutLimit
        public void SetBlend(Blend b) { m_blend = b; }
        public void SetAnimIntvl(int i) { m_a_intvl = i; }
        public void SetHorizonRev(bool b) { b_horiz_rev = b; }
        /// <summary>
        /// Lifetime in timer ticks from birth. Zero or less means the particle dies only by
        /// culling, by scale, or at the end of a non-looping animation.
        /// </summary>
        public void SetTimeLimit(int t) { m_l_time = t; }
        public void SetDrawFlag(bool b) { b_draw = b; }
        public void SetAnimLoop(bool b) { b_a_loop = b; }
        /// <summary>
        /// n frames side by side across the image. The particle turns them on its own copy of the
        /// texture coordinates, which FreeAnimTex frees.
        /// </summary>
        public unsafe void SetAnimCount(int n)
        {
            // An n of zero or less leaves the particle unanimated and still pointing at the
            // generator's shared texture coordinates. Every call of SetAnimTexPos is guarded by
            // m_a_count being positive, so those shared coordinates are never rewritten.
            m_a_count = n;
            if (n > 0)
            {
                // A private copy is needed because SetAnimTexPos rewrites the coordinates for each
                // frame. Writing the shared buffer would move every particle of the generator to
                // this frame.
                a_anm_tex = (float*)Marshal.AllocHGlobal(sizeof(float) * 8);
                for (int i = 0; i < 8; i++) a_anm_tex[i] = a_tex[i];
                a_tex = a_anm_tex;
                // Example: a 256-wide image with n = 4 gives frames 64 wide.
                m_w = p_tex.Width / n;
                // Starts the frame clock and writes frame m_a_index, which is 0 for a new
                // particle.
                m_a_time = CAb2System.GetTimer().Time;
                SetAnimTexPos();
            }
        }
        public static void SetOutLimit(bool b)
        {
            // Perspective box: x from -500 to 500 and y from -400 to 400 around the centred origin
            // that SetPos produces.
            if (b)
            {
                outr = OFFY + 200;
                outl = -outr;
                outb = OFFX;
                outt = -outb;
            }
            else
            {
                // Orthographic box: the 800x600 screen widened by LIMIT on each side, so x runs
                // from -100 to 900 and y from -100 to 700.
                outl = -LIMIT;
                outr = 800 + LIMIT;
                outt = -LIMIT;
                outb = 600 + LIMIT;
            }
        }
        #endregion

        /// <summary>
        /// フレーム更新
        /// </summary>
        public int Exec(float per)
        {
            // work is a scratch vector reused for each product of a rate and the step per, which
            // is the elapsed seconds that ParticleCtrl.Task passes. Speed is advanced before
            // position, so the position step uses the updated speed. The using block disposes work
            // on every return path.
            using (var work = new Axis3())
            {
                /// 加速
                work.Mul(pos_a, per);
                /// 移動速度更新
                pos_s.Pls(work);
                /// 加速
                work.Mul(pos_s, per);
                /// 移動値更新
                pos.Pls(work);

                /// 存在時間アウトチェック
                if (m_l_time > 0)
                {
                    // Age in ticks since construction. With a limit of 1000, a particle born at
                    // tick 5000 is removed from tick 6001 on.
                    if (CAb2System.GetTimer().Time - m_time > m_l_time)
                    {
                        // Returning the generator id instead of 0 tells ParticleCtrl.Task to
                        // dispose and remove this particle and to decrement that generator's
                        // count. Ids from ParticleCtrl.Create start at 1, so a removal id never
                        // equals the keep-alive 0.
                        return m_g_id;
                    }
                }

                // 場外カットチェック
                if (pos.x < outl) return m_g_id;
                if (pos.x > outr) return m_g_id;
                if (pos.y < outt) return m_g_id;
                if (pos.y > outb) return m_g_id;
                // Depth limits follow the camera at z = CAMERA_Z (1110). Below -FAR_RANGE (-800)
                // lies past the far plane at distance 1910 that Draw sets, and above 1110 lies
                // behind the camera.
                if (pos.z < -ParticleCtrl.FAR_RANGE) return m_g_id;
                if (pos.z > ParticleCtrl.CAMERA_Z) return m_g_id;
                // A scale at or below zero on any axis ends the particle, so a negative scale
                // speed makes it shrink away rather than flip.
                if (scale.x <= 0) return m_g_id;
                if (scale.y <= 0) return m_g_id;
                if (scale.z <= 0) return m_g_id;

                // Frames advance by time, not once per step. At most one frame is turned per Exec,
                // even when several intervals have passed.
                if (m_a_count > 0)
                {
                    /// アニメーション時間
                    if (CAb2System.GetTimer().Time - m_a_time > m_a_intvl)
                    {
                        /// １コマめくる
                        if (++m_a_index >= m_a_count)
                        {
                            // Past the last frame, a looping animation wraps to frame 0. Otherwise
                            // the particle is removed, so a non-looping animation also bounds its
                            // lifetime.
                            if (b_a_loop)
                            {
                                m_a_index = 0;
                                SetAnimTexPos();
                            }
                            else return m_g_id;
                        }
                        else SetAnimTexPos();
                        // The frame clock restarts from now instead of advancing by m_a_intvl, so
                        // any overshoot is dropped and frames stay at least one interval apart.
                        m_a_time = CAb2System.GetTimer().Time;
                    }
                }


                /// 回転移動値更新
                work.Mul(angle_s, per);
                // Rotation and scale are updated after the cull checks, so the scale checked above
                // is the one from the previous step. As with position, scale speed is advanced
                // before scale.
                angle.Pls(work);
                /// 拡大縮小移動値更新
                work.Mul(scale_a, per);
                scale_s.Pls(work);
                /// 拡大縮小移動値更新
                work.Mul(scale_s, per);
                scale.Pls(work);
            }

            return 0;
        }

        /// <summary>
        /// マトリックス計算・描画
        /// </summary>
        public void Draw()
        {
            // A hidden particle still moves and ages in Exec; only its drawing is skipped.
            if (b_draw)
            {
                OpenGl.Gl.glPushMatrix();
                // Loading the identity replaces the current modelview, so the camera set in
                // ParticleCtrl.Draw must sit in the projection matrix. Push and pop keep the
                // caller's modelview intact.
                OpenGl.Gl.glLoadIdentity();
                {
                    var p = pos;
                    OpenGl.Gl.glTranslatef(p.x, p.y, p.z);
                }
                // In OpenGL call order the quad is scaled first, then rotated about z, y and x in
                // degrees, then moved to pos.
                OpenGl.Gl.glRotatef(angle.x, 1.0f, 0.0f, 0.0f);
                OpenGl.Gl.glRotatef(angle.y, 0.0f, 1.0f, 0.0f);
                OpenGl.Gl.glRotatef(angle.z, 0.0f, 0.0f, 1.0f);
                {
                    var p = scale;
                    OpenGl.Gl.glScalef(p.x, p.y, p.z);
                }

                p_tex.Bind();	// テクスチャをバインド
                OpenGl.Gl.glEnableClientState(OpenGl.Gl.GL_VERTEX_ARRAY);
                OpenGl.Gl.glEnableClientState(OpenGl.Gl.GL_TEXTURE_COORD_ARRAY);
                unsafe
                {
                    // Uses this particle's own animation copy of the texture coordinates, or the
                    // generator's shared buffer if it is unanimated.
                    OpenGl.Gl.glTexCoordPointer(
                        2, OpenGl.Gl.GL_FLOAT, 0, (System.IntPtr)a_tex);
                    /// 加算描画・乗算描画
                    switch (m_blend)
                    {
                        // NORMAL and ADD use the screen object's helpers. Any other Blend value
                        // leaves the blend state from the previous draw in place.
                        case Blend.NORMAL: CAb2System.GetScr().BlendSrcAlpha(); break;
                        case Blend.DODGE:
                            CAb2System.GetScr().Blend = true;
                            // DODGE multiplies the source by the destination and adds the
                            // destination, so it can only brighten what is already drawn.
                            OpenGl.Gl.glBlendFunc(
                                OpenGl.Gl.GL_DST_COLOR, OpenGl.Gl.GL_ONE);
                            break;
                        case Blend.ADD: CAb2System.GetScr().BlendAddColorAlpha(); break;
                    }
                    OpenGl.Gl.glVertexPointer(
                        3, OpenGl.Gl.GL_FLOAT, 0, (System.IntPtr)a_vtx);
                    // Four indices from the generator's 0..3 index buffer draw the corners in
                    // order as one quad.
                    OpenGl.Gl.glDrawElements(
                        OpenGl.Gl.GL_QUADS, 4, OpenGl.Gl.GL_UNSIGNED_INT,
                        (System.IntPtr)a_idx);
                }
                p_tex.Unbind();	// バインドを解除
                OpenGl.Gl.glDisableClientState(OpenGl.Gl.GL_TEXTURE_COORD_ARRAY);

                OpenGl.Gl.glPopMatrix();
            }
        }

        #region アニメーションテクスチャ再設定

        /// <summary>
        /// アニメーションテクスチャ設定(SetAnimTexPos)
        /// </summary>
        public unsafe void SetAnimTexPos()
        {
            // Left edge of frame m_a_index. With frames 64 wide, frame 2 spans 128 to 192.
            m_tx = (float)(m_a_index * m_w);
            // Horizontal reversal swaps the left and right u values, which mirrors the frame
            // without touching the vertices.
            if (b_horiz_rev)
            {
                a_tex[0] = m_w + m_tx;
                a_tex[2] = m_tx;
            }
            else
            {
                a_tex[0] = m_tx;
                a_tex[2] = m_w + m_tx;
            }
            // The coordinates are (u,v) pairs for bottom-left, bottom-right, top-right and
            // top-left. Top-right therefore takes the right u and top-left takes the left u.
            a_tex[4] = a_tex[2];
            a_tex[6] = a_tex[0];
            // Bottom corners take v = image height. The top v values at indices 5 and 7 stay 0
            // from the copied coordinates.
            a_tex[1] = a_tex[3] = p_tex.Height;	// p_tex.h相当
        }
        #endregion

        /// <summary>
        /// 開放
        /// </summary>
        unsafe void FreeAnimTex()
        {
            // Only animated particles own this buffer. For the others it stays null and nothing is
            // freed.
            if (a_anm_tex != null)
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal((System.IntPtr)a_anm_tex);
            }
        }

        /// <summary>
        /// ゲッター
        /// </summary>
        public int GetId() { return m_g_id; }

        /// <summary>
        /// Texture owned by the generator, which loads and releases it; every particle of that
        /// generator draws with it.
        /// </summary>
        private Yanesdk.Draw.GlTexture p_tex;
        private int m_g_id;
        private int m_time;
        private int m_l_time;
        /// <summary>
        /// Tick at which the current animation frame began.
        /// </summary>
        private int m_a_time;

        /// <summary>
        /// Public so ParticleGenerate.Add can write angle and scale directly, bypassing the
        /// setters. readonly fixes which objects these are, not their fields.
        /// </summary>
        public readonly Axis3 pos,
                              pos_s,
                              pos_a,
                              angle,
                              angle_s,
                              scale,
                              scale_s,
                              scale_a;

        private unsafe float* a_vtx;
        private unsafe uint* a_idx;
        /// <summary>
        /// Points at either the generator's shared coordinates or, after SetAnimCount with n &gt;
        /// 0, at a_anm_tex.
        /// </summary>
        private unsafe float* a_tex;
        /// <summary>
        /// Eight-float copy owned by this particle, allocated by SetAnimCount and freed by
        /// FreeAnimTex.
        /// </summary>
        private unsafe float* a_anm_tex;

        private Blend m_blend;
        private int m_a_count;
        private int m_a_index;
        private int m_a_intvl;
        /// <summary>
        /// m_w is the frame width and m_tx is the current frame's left edge, both in
        /// texture-coordinate units.
        /// </summary>
        private float m_w, m_tx;
        private bool b_horiz_rev,
                     b_draw,
                     b_a_loop;

        // マネージドリソースの解放
        // マネージドではない要素の破棄処理
        protected virtual void Dispose(bool disposing)
        {
            // Each release sits in the finally of the one before, so a throwing Dispose still lets
            // the rest run. The shared generator buffers are not freed here.
            if (disposing)
            {
                try
                {
                    FreeAnimTex();
                }
                finally
                {
                    try
                    {
                        scale_a.Dispose();
                    }
                    finally
                    {
                        try
                        {
                            scale_s.Dispose();
                        }
                        finally
                        {
                            try
                            {
                                scale.Dispose();
                            }
                            finally
                            {
                                try
                                {
                                    angle_s.Dispose();
                                }
                                finally
                                {
                                    try
                                    {
                                        angle.Dispose();
                                    }
                                    finally
                                    {
                                        try
                                        {
                                            pos_a.Dispose();
                                        }
                                        finally
                                        {
                                            try
                                            {
                                                pos_s.Dispose();
                                            }
                                            finally
                                            {
                                                pos.Dispose();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// 描画要素生成クラス
    /// </summary>
    public class ParticleGenerate : System.IDisposable
    {
        #region 各変数初期化

        /// <summary>
        /// テクスチャID
        /// </summary>
        private Yanesdk.Draw.GlTexture p_tex;

        /// <summary>
        /// 存在時間
        /// </summary>
        private int m_t_start, m_t_limit, m_t_ago, m_t_p_limit, m_t_p_rng;

        /// <summary>
        /// ID, 総発生値, 発生値, アニメーション総数, アニメーション間隔, 発生間隔, 描画ソート優先度
        /// </summary>
        private int m_id, m_count, m_gen_value, m_a_count, m_a_intvl, m_intrvl, m_prio;

        private Blend m_blend;
        /// <summary>
        /// Once b_dead is set, Exec no longer ages or emits and only waits for the generator's
        /// particles to be gone.
        /// </summary>
        private bool b_dead, b_horiz_rev, b_a_loop;

        /// <summary>
        /// 頂点座標, インデックス, 頂点カラー, テクスチャ座標
        /// </summary>
        private unsafe float* a_vtx;
        private unsafe uint* a_idx;
        private unsafe float* a_col;
        private unsafe float* a_tex;

        /// <summary>
        /// 発生位置, 発生位置偏差後
        /// </summary>
        private readonly Axis3 pos, pos_rng,

        /// <summary>
        /// 移動速度, 速度偏差後
        /// </summary>
                               speed, spd_rng,

        /// <summary>
        /// 移動加速度
        /// </summary>
                               accele,

        /// <summary>
        /// 回転角, 回転角度偏差, 回転速度, 回転速度偏差
        /// </summary>
                               angle, agl_rng, agl_spd, agl_spd_rng,

        /// <summary>
        /// 拡大率, 拡大率偏差, 拡大率変化値, 拡大率変化値偏差, 拡大率加速度
        /// </summary>
                               scale, scl_rng, scl_spd, scl_spd_rng, scl_accele;
        /// <summary>
        /// When nonzero, these give one range for all three axes, so each particle scales uniformly
        /// (see Add).
        /// </summary>
        float all_scl_rng, all_scl_spd_rng;

        #endregion

        /// <summary>
        /// Generator id at x,y,z (screen pixels; Particle.SetPos turns them) drawing the image
        /// file on one quad of the image's size. Scale 1, nothing moving, nothing emitted until
        /// its values are set.
        /// </summary>
        public unsafe ParticleGenerate(string file, int id, int x, int y, int z)
        {
            // The position and all ranges are in screen pixels with y down; Particle's setters
            // convert them.
            pos = new Axis3(x, y, z);
            pos_rng = new Axis3();
            speed = new Axis3();
            spd_rng = new Axis3();
            accele = new Axis3();
            angle = new Axis3();
            agl_rng = new Axis3();
            agl_spd = new Axis3();
            agl_spd_rng = new Axis3();
            scale = new Axis3(1f, 1f, 1f);
            scl_rng = new Axis3();
            scl_spd = new Axis3();
            scl_spd_rng = new Axis3();
            scl_accele = new Axis3();
            // The generator owns this texture. Every particle it emits draws with it, and
            // ReleaseResources frees it.
            p_tex = new Yanesdk.Draw.GlTexture();
            p_tex.Load(file);
            m_id = id;
            // m_t_ago starts at creation, so with an interval set the first automatic burst comes
            // one interval after creation.
            m_t_start = CAb2System.GetTimer().Time;
            m_t_ago = m_t_start;
            // Corners bottom-left, bottom-right, top-right, top-left about the centre (y up), with
            // texture coordinates in pixels as Particle.SetAnimTexPos writes them.
            float w = p_tex.Width * 0.5f, h = p_tex.Height * 0.5f;
            float[] vtx = { -w, -h, 0, w, -h, 0, w, h, 0, -w, h, 0 };
            float[] tex = { 0, p_tex.Height, p_tex.Width, p_tex.Height, p_tex.Width, 0, 0, 0 };
            // Unmanaged buffers keep fixed addresses for glVertexPointer and glTexCoordPointer
            // across frames. Particles store these raw pointers, so the buffers must outlive every
            // particle that draws with them.
            a_vtx = (float*)Marshal.AllocHGlobal(sizeof(float) * 12);
            a_idx = (uint*)Marshal.AllocHGlobal(sizeof(uint) * 4);
            a_col = (float*)Marshal.AllocHGlobal(sizeof(float) * 16);
            a_tex = (float*)Marshal.AllocHGlobal(sizeof(float) * 8);
            for (int i = 0; i < 12; i++) a_vtx[i] = vtx[i];
            for (int i = 0; i < 8; i++) a_tex[i] = tex[i];
            for (int i = 0; i < 16; i++) a_col[i] = 1f;
            // Indices 0..3 walk the corners in order, which Particle.Draw draws as one GL_QUADS.
            for (uint i = 0; i < 4; i++) a_idx[i] = i;
        }

        #region リソースを解放
        private unsafe void ReleaseResources()
        {
            // テクスチャを削除
            p_tex.Release();
            if (p_tex != null) p_tex.Dispose();

            // 確保した領域を解放
            Marshal.FreeHGlobal((System.IntPtr)a_vtx);
            Marshal.FreeHGlobal((System.IntPtr)a_idx);
            Marshal.FreeHGlobal((System.IntPtr)a_col);
            Marshal.FreeHGlobal((System.IntPtr)a_tex);
        }
        #endregion

        #region 直で存在判定
        /// <summary>
        /// 存在判定
        /// </summary>
        public int Exec()
        {
            /// 発生完了で殺しておく
            if (b_dead)
            {
                // A dead generator returns 0 while its particles live, which keeps it. It returns
                // 1 once SubCount has brought m_count to zero, and ParticleCtrl.Task then disposes
                // and removes it.
                if (m_count > 0) return 0;
                else return 1;
            }

            /// 存在時間
            var t = CAb2System.GetTimer().Time - this.m_t_start;
            // Lifetime in ticks from creation; zero or less means it lives until killed. Example:
            // with a limit of 3000 and creation at tick 1000, the generator is marked dead on the
            // first Exec after tick 4000.
            if (m_t_limit > 0 && t > m_t_limit)
            {
                // Marking dead does not return here, so this same call may still emit one last
                // burst below.
                b_dead = true;
            }

            /// 発生間隔チェック
            t = CAb2System.GetTimer().Time - this.m_t_ago;
            // Interval emission. With m_intrvl zero or less, the generator emits only through
            // ParticleCtrl.Play. Add resets m_t_ago, so bursts come at least one interval apart.
            if (m_intrvl > 0 && t > m_intrvl)
            {
                Add();
            }

            return 0;
        }
        #endregion

        #region 追加
        /// <summary>
        /// 描画オブジェクト追加
        /// </summary>
        public unsafe Particle Add()
        {
            // p1 is a scratch vector reused for every randomized value. p keeps the last particle
            // made so it can be returned, or stays null if m_gen_value is zero or less.
            Axis3 p1 = null;
            Particle p = null;

            using (p1 = new Axis3())
            {
                // One burst makes m_gen_value particles, each drawn afresh from the base values
                // plus their ranges.
                for (int i = 0; i < m_gen_value; i++)
                {
                    /// 描画オブジェクト作成
                    p = new Particle(m_id, p_tex, a_vtx, a_idx, a_tex);

                    /// pos
                    p1.Range(pos, pos_rng);
                    // SetPos, SetSpeed and SetAccel turn the screen-space values into world space.
                    // The angle and scale values below are written straight into the particle's
                    // vectors.
                    p.SetPos(p1);

                    /// speed
                    p1.Range(speed, spd_rng);
                    p.SetSpeed(p1);

                    /// accele
                    p.SetAccel(accele);

                    /// angle
                    p1.Range(angle, agl_rng);
                    p.angle.x = p1.x;
                    p.angle.y = p1.y;
                    p.angle.z = p1.z;

                    /// angle_s
                    p1.Range(agl_spd, agl_spd_rng);
                    p.angle_s.x = p1.x;
                    p.angle_s.y = p1.y;
                    p.angle_s.z = p1.z;

                    // A nonzero all_scl_rng draws one random scale from the x component and copies
                    // it to y and z, giving uniform scaling. This overwrites scl_rng, the same
                    // object SclRng returns, so any per-axis range set through SclRng is lost.
                    if (all_scl_rng != 0)
                    {
                        scl_rng.x = all_scl_rng;
                        scl_rng.y = 0;
                        scl_rng.z = 0;
                        p1.Range(scale, scl_rng);
                        float xyz = p1.x;
                        p1.x = xyz;
                        p1.y = xyz;
                        p1.z = xyz;
                    }
                    else
                    {
                        p1.Range(scale, scl_rng);
                    }
                    /// scale
                    p.scale.x = p1.x;
                    p.scale.y = p1.y;
                    p.scale.z = p1.z;

                    // Scale speed gets the same uniform treatment, overwriting scl_spd_rng.
                    if (all_scl_spd_rng != 0)
                    {
                        scl_spd_rng.x = all_scl_spd_rng;
                        scl_spd_rng.y = 0;
                        scl_spd_rng.z = 0;
                        p1.Range(scl_spd, scl_spd_rng);
                        float xyz = p1.x;
                        p1.x = xyz;
                        p1.y = xyz;
                        p1.z = xyz;
                    }
                    else
                    {
                        p1.Range(scl_spd, scl_spd_rng);
                    }
                    /// scle_s
                    p.scale_s.x = p1.x;
                    p.scale_s.y = p1.y;
                    p.scale_s.z = p1.z;

                    /// scle_a
                    p.scale_a.x = scl_accele.x;
                    p.scale_a.y = scl_accele.y;
                    p.scale_a.z = scl_accele.z;

                    p.SetBlend(m_blend);
                    p.SetHorizonRev(b_horiz_rev);
                    // SetAnimCount must follow SetHorizonRev, because it writes the first frame's
                    // coordinates and those read the reversal flag.
                    p.SetAnimCount(m_a_count);
                    p.SetAnimIntvl(m_a_intvl);
                    p.SetAnimLoop(b_a_loop);

                    /// プライオリティ
                    ParticleCtrl.Get(m_prio).PtclAdd(p);

                    /// 存在時間
                    var tl = CAb2System.GetRand().GetRand(m_t_p_rng << 1) + (1 - m_t_p_rng) + m_t_p_limit;
                    // Lifetime is m_t_p_limit plus a random draw over twice m_t_p_rng, offset by 1
                    // - m_t_p_rng. With a limit of 1000 and a range of 50, the result is
                    // GetRand(100) + 951.
                    p.SetTimeLimit(tl);

                    // m_count tracks live particles. ParticleCtrl lowers it through SubCount when
                    // one is removed, and a dead generator is not released while it is above zero.
                    m_count++;
                }
            }

            /// パーティクル発生時間を設定
            this.m_t_ago = CAb2System.GetTimer().Time;

            /// 最後の設定アドレスを返しておく
            return p;
        }
        #endregion

        /// <summary>
        /// 描画オブジェクト削除
        /// </summary>
        public void DeleteParticle()
        {
            // Removes particles only from the controller at the current priority. Particles
            // emitted before a SetPriority change stay in their old controller.
            ParticleCtrl.Get(m_prio).DeleteParticle(m_id);
        }

        /// <summary>
        /// ゲッター
        /// </summary>
        public int GetId() { return m_id; }
        /// <summary>
        /// The getters return the live vectors, so callers set emission values by writing their
        /// fields, for example Speed().x = 100.
        /// </summary>
        public Axis3 Pos() { return pos; }
        public Axis3 PosRng() { return pos_rng; }
        public Axis3 Speed() { return speed; }
        public Axis3 SpdRng() { return spd_rng; }
        public Axis3 Accele() { return accele; }
        public Axis3 Angle() { return angle; }
        public Axis3 AngRng() { return agl_rng; }
        public Axis3 AngSpd() { return agl_spd; }
        public Axis3 AngSpdRng() { return agl_spd_rng; }
        public Axis3 Scale() { return scale; }
        public Axis3 SclRng() { return scl_rng; }
        public Axis3 SclSpd() { return scl_spd; }
        public Axis3 SclSpdRng() { return scl_spd_rng; }
        public Axis3 SclAccele() { return scl_accele; }

        /// <summary>
        /// パーティクル数デクリメント
        /// </summary>
        public void SubCount() { m_count--; }

        /// <summary>
        /// 死亡判定フラグ
        /// </summary>
        public void DeadFlag(bool b) { b_dead = b; }

        /// <summary>
        /// セッター
        /// </summary>
        public void SetPriority(int p) { m_prio = p; }
        /// <summary>
        /// Interval in ticks between automatic bursts (see Exec).
        /// </summary>
        public void SetInterval(int t) { m_intrvl = t; }
        public void SetValue(int v) { m_gen_value = v; }
        /// <summary>
        /// Generator lifetime in ticks; zero or less disables it.
        /// </summary>
        public void SetLimit(int t) { m_t_limit = t; }


        /// <summary>
        /// 描画モード設定
        /// </summary>
        public void SetBlend(Blend b) { m_blend = b; }
        /// <summary>
        /// アニメーション間隔設定
        /// </summary>
        public void SetAnimIntvl(int i) { m_a_intvl = i; }
        /// <summary>
        /// n frames side by side across the image: the quad is narrowed to one frame.
        /// </summary>
        public unsafe void SetAnimCount(int n)
        {
            // This narrows the shared vertex buffer, so particles this generator has already
            // emitted change width too. Example: width 256 with n = 4 gives a half-width of 32, so
            // x runs from -32 to 32.
            m_a_count = n;
            float w = p_tex.Width / n * 0.5f;
            a_vtx[0] = a_vtx[9] = -w;
            a_vtx[3] = a_vtx[6] = w;
        }
        /// <summary>
        /// 水平反転設定
        /// </summary>
        public void SetHorizonRev(bool b) { b_horiz_rev = b; }

        /// <summary>
        /// 描画要素存在時間設定
        /// </summary>
        public void SetPtclLimit(int t) { m_t_p_limit = t; }
        /// <summary>
        /// 描画要素存在時間偏差設定
        /// </summary>
        public void SetPtclLimitRng(int r) { m_t_p_rng = r; }
        /// <summary>
        /// アニメーションループ設定
        /// </summary>
        public void SetAnimLoop(bool b) { b_a_loop = b; }

        /// <summary>
        /// 全体最小・最大スケール偏差設定
        /// </summary>
        public void SetAllSclRng(float r)
        {
            all_scl_rng = r;
        }
        public void SetAllSclSpdRng(float r)
        {
            all_scl_spd_rng = r;
        }

        // マネージドリソースの解放
        // マネージドではない要素の破棄処理
        protected virtual void Dispose(bool disposing)
        {
            // Frees the texture and the unmanaged buffers first, then each Axis3 in a chain of
            // finally blocks so that one failure does not stop the rest.
            if (disposing)
            {
                try
                {
                    ReleaseResources();
                }
                finally
                {
                    try
                    {
                        scl_accele.Dispose();
                    }
                    finally
                    {
                        try
                        {
                            scl_spd_rng.Dispose();
                        }
                        finally
                        {
                            try
                            {
                                scl_spd.Dispose();
                            }
                            finally
                            {
                                try
                                {
                                    scl_rng.Dispose();
                                }
                                finally
                                {
                                    try
                                    {
                                        scale.Dispose();
                                    }
                                    finally
                                    {
                                        try
                                        {
                                            agl_spd_rng.Dispose();
                                        }
                                        finally
                                        {
                                            try
                                            {
                                                agl_spd.Dispose();
                                            }
                                            finally
                                            {
                                                try
                                                {
                                                    agl_rng.Dispose();
                                                }
                                                finally
                                                {
                                                    try
                                                    {
                                                        angle.Dispose();
                                                    }
                                                    finally
                                                    {
                                                        try
                                                        {
                                                            accele.Dispose();
                                                        }
                                                        finally
                                                        {
                                                            try
                                                            {
                                                                spd_rng.Dispose();
                                                            }
                                                            finally
                                                            {
                                                                try
                                                                {
                                                                    speed.Dispose();
                                                                }
                                                                finally
                                                                {
                                                                    try
                                                                    {
                                                                        pos_rng.Dispose();
                                                                    }
                                                                    finally
                                                                    {
                                                                        pos.Dispose();
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// パーティクルクラス
    /// </summary>
    public class ParticleCtrl : Yanesdk.System.TaskBase, System.IDisposable
    {
        /// <summary>
        /// パーティクルのプライオリティ
        /// </summary>
        public enum Prio
        {
            /// <summary>
            /// PRIO_NUM is the number of controllers, not a priority; both static constructors size
            /// their arrays by it.
            /// </summary>
            PRIO_NUM = 3,
            PRIO_02 = 2,
            PRIO_01 = 1,
            PRIO_00 = 0,
        }

        /// <summary>
        /// The camera sits at z = 1110 looking at the origin, and the far plane is FAR_RANGE beyond
        /// the origin, at distance 1910 from the camera.
        /// </summary>
        public const float CAMERA_Z = 1110;
        public const float FAR_RANGE = 800;
        /// <summary>
        /// One controller per priority, created in the static constructor; each holds its own
        /// particle list.
        /// </summary>
        private static ParticleCtrl[] a_self;
        private System.Collections.Generic.List<Particle> l_ptcl;
        /// <summary>
        /// Unlike particles, generators are shared by every controller. Their ids count up from 1
        /// through m_gen_count.
        /// </summary>
        private static System.Collections.Generic.List<ParticleGenerate> l_gnrt;
        private int m_time;
        private static int m_gen_count;
        /// <summary>
        /// Screen offset that Particle.SetPos adds. Task overwrites it from DrawTask on every run,
        /// so a value from SetOffset lasts only until the next Task.
        /// </summary>
        public static float offset_x, offset_y;
        private static bool b_perspective;
        private static bool b_z_buffer;

        /// <summary>
        /// n must be 0..2; any other index throws from the array access.
        /// </summary>
        public static ParticleCtrl Get(int n) { return a_self[n]; }

        public override int Task(object o)
        {
            offset_x = DrawTask.m_offset_x;
            offset_y = DrawTask.m_offset_y;

            /// 発生オブジェクト作成
            {
                // Walks backward so that removing entry i leaves the entries still to visit at
                // their indices. Every controller's Task walks this shared list, so each one runs
                // every generator's Exec.
                var i = l_gnrt.Count - 1;
                if (i >= 0)
                {
                    do
                    {
                        // A nonzero result means a dead generator with no live particles left.
                        if (l_gnrt[i].Exec() != 0)
                        {
                            if (l_gnrt[i] != null) l_gnrt[i].Dispose();
                            l_gnrt.Remove(l_gnrt[i]);
                        }
                    }
                    while (0 <= --i);
                }
            }

            /// 描画オブジェクト更新
            float gt = (float)(CAb2System.GetTimer().Time - m_time) / 1000.0f;
            // The step passed to Particle.Exec is the elapsed ticks divided by 1000, so 16 ticks
            // give 0.016. Resetting m_time right after means each step covers only the time since
            // this controller's previous run.
            m_time = CAb2System.GetTimer().Time;
            {
                var i = l_ptcl.Count - 1;
                if (i >= 0)
                {
                    do
                    {
                        int id;
                        // A positive result is the generator id of a particle to remove. Lowering
                        // that generator's count lets it be released once it is dead.
                        if ((id = l_ptcl[i].Exec(gt)) > 0)
                        {
                            if (l_ptcl[i] != null) l_ptcl[i].Dispose();
                            l_ptcl.Remove(l_ptcl[i]);

                            GetGenerate(id).SubCount();
                        }
                    }
                    while (0 <= --i);
                }
            }

            return 0;
        }

        /// <summary>
        /// パーティクル発生オブジェクト取得
        /// </summary>
        public static ParticleGenerate GetGenerate(int id)
        {
            // Linear search over the shared list. Returns null when the id is unknown or the
            // generator has already been removed.
            foreach (var g in l_gnrt)
            {
                if (g.GetId() == id) return g;
            }
            return null;
        }
        /// <summary>
        /// 発生オブジェクトを殺す
        /// </summary>
        public static void Kill(int id)
        {
            // Kill only marks the generator; Task releases it once its particles are gone.
            var g = GetGenerate(id);
            if (g != null) g.DeadFlag(true);
        }

        /// <summary>
        /// 発生オブジェクトを全て殺す
        /// </summary>
        public static void AllGenerateKill()
        {
            foreach (var g in l_gnrt)
            {
                if (g != null) g.DeadFlag(true);
            }
        }

        /// <summary>
        /// 描画オブジェクト全て消去
        /// </summary>
        public static void AllParticleKill()
        {
            // Release also empties the shared generator list, so the first controller's call
            // disposes every generator and the later calls only clear their own particles.
            for (int i = 0; i < a_self.Length; i++) a_self[i].Release();
        }

        /// <summary>
        /// 発生オブジェクト作成
        /// </summary>
        public static int Create(string f, int x, int y, int z)
        {
            // Incrementing before use makes the first id 1, which keeps 0 free as Particle.Exec's
            // keep-alive value.
            m_gen_count++;

            var p = new ParticleGenerate(f, m_gen_count, x, y, z);
            l_gnrt.Add(p);

            return m_gen_count;
        }
        /// <summary>
        /// 発生オブジェクトから描画オブジェクトを発射
        /// </summary>
        public static void Play(int id)
        {
            // Emits one burst immediately, independent of any interval; an unknown id does
            // nothing.
            var p = GetGenerate(id);
            if (p != null) p.Add();
        }

        /// <summary>
        /// モード設定
        /// </summary>
        public static void SetPerspective(bool b)
        {
            b_perspective = b;
            // The cull box is switched together with the projection, so Particle.Exec matches what
            // Draw shows.
            Particle.SetOutLimit(b_perspective);
        }
        public static bool GetPerspective()
        {
            return b_perspective;
        }

        /// <summary>
        /// オフセット設定
        /// </summary>
        public static void SetOffset(float x, float y)
        {
            offset_x = x; offset_y = y;
        }

        /// <summary>
        /// コントローラ数取得
        /// </summary>
        public static int GetCtrlCount()
        {
            return a_self.Length;
        }

        /// <summary>
        /// setter
        /// </summary>
        public static void SetZBuffer(bool b)
        {
            b_z_buffer = b;
        }

        /// <summary>
        /// 描画
        /// </summary>
        public void Draw()
        {
            // With the depth range reversed to 1..0, nearer fragments get larger depth values.
            // Clearing to 0 makes the cleared buffer the farthest, and GL_GEQUAL then passes a
            // fragment only if it is at least as near as what is already drawn.
            if (b_z_buffer)
            {
                OpenGl.Gl.glDepthRange(1.0f, 0.0f);	// 深度範囲
                OpenGl.Gl.glClearDepth(0.0f);	// 深度値初期化
                OpenGl.Gl.glClear(OpenGl.Gl.GL_DEPTH_BUFFER_BIT);
                OpenGl.Gl.glEnable(OpenGl.Gl.GL_DEPTH_TEST);	// デフォルト有効
                OpenGl.Gl.glDepthFunc(OpenGl.Gl.GL_GEQUAL);	// 大とかで深度テスト
            }
            /// αなら描画
            OpenGl.Gl.glEnable(OpenGl.Gl.GL_ALPHA_TEST);
            // Fully transparent texels are discarded, so they write neither colour nor depth and
            // do not hide particles behind them.
            OpenGl.Gl.glAlphaFunc(OpenGl.Gl.GL_GREATER, 0.0f);

            /// マトリックスモード変更
            OpenGl.Gl.glMatrixMode(OpenGl.Gl.GL_PROJECTION);
            {
                OpenGl.Gl.glPushMatrix();
                {
                    OpenGl.Gl.glLoadIdentity();

                    if (b_perspective)
                    {
                        // A 30-degree vertical view at 4:3, with the far plane at 1910, which is
                        // exactly the distance from the camera to z = -800.
                        OpenGl.Glu.gluPerspective(30.0f, (4.0f / 3.0f), 0.1f, FAR_RANGE + CAMERA_Z);
                    }
                    else
                    {
                        // A pixel-sized view, with x 0..800 and y 0..600 upward, matching the
                        // orthographic conversion in SetPos. With the camera at 1110 and the near
                        // plane at 1, depths from -800 to 1109 are visible.
                        OpenGl.Gl.glOrtho(
                            0.0f, 800.0f,
                            0.0f, 600.0f, 1.0, FAR_RANGE + CAMERA_Z);
                    }
                    // The camera goes into the projection matrix because each Particle.Draw loads
                    // an identity modelview.
                    OpenGl.Glu.gluLookAt(
                        0, 0, CAMERA_Z,
                        0, 0, 0,
                        0, 1, 0);
                }
            }
            /// マトリックスモード変更
            OpenGl.Gl.glMatrixMode(OpenGl.Gl.GL_MODELVIEW);

            // Sorting by ascending z draws the farthest particles first, so nearer blended ones
            // land on top of them.
            l_ptcl.Sort(CompareZ);

            /// 描画オブジェクト描画
            foreach (var o in l_ptcl)
            {
                o.Draw();
            }


            /// マトリックスモード変更
            OpenGl.Gl.glMatrixMode(OpenGl.Gl.GL_PROJECTION);
            // Restores the caller's projection matrix pushed above.
            OpenGl.Gl.glPopMatrix();
            /// マトリックスモード変更
            OpenGl.Gl.glMatrixMode(OpenGl.Gl.GL_MODELVIEW);
            OpenGl.Gl.glDisable(OpenGl.Gl.GL_DEPTH_TEST);
            OpenGl.Gl.glDisable(OpenGl.Gl.GL_ALPHA_TEST);
        }

        /// <summary>
        /// リソース解放
        /// </summary>
        public void Release()
        {
            // Disposes all shared generators, freeing their textures and buffers, and then this
            // controller's particles. Particle.Dispose does not read those freed pointers.
            int i;
            if ((i = l_gnrt.Count - 1) >= 0)
            {
                while (i >= 0)
                {
                    if (l_gnrt[i] != null) l_gnrt[i].Dispose();
                    l_gnrt.Remove(l_gnrt[i]);
                    i--;
                }
            }
            // Removes particles by element from the end, the same backward walk that Task uses.
            if ((i = l_ptcl.Count - 1) >= 0)
            {
                while (i >= 0)
                {
                    if (l_ptcl[i] != null) l_ptcl[i].Dispose();
                    l_ptcl.Remove(l_ptcl[i]);
                    i--;
                }
            }
        }

        /// <summary>
        /// パーティクル追加
        /// </summary>
        public void PtclAdd(Particle p)
        {
            l_ptcl.Add(p);
        }

        /// <summary>
        /// zソート用
        /// </summary>
        public int CompareZ(Particle a, Particle b)
        {
            // Compares by z only. Particles with equal z return 0, so their order after the sort
            // is not fixed.
            float aa = a.pos.z;
            float bb = b.pos.z;

            if (aa < bb)
            {
                return -1;
            }
            else if (aa > bb)
            {
                return +1;
            }
            return 0;
        }

        /// <summary>
        /// パーティクルのみ削除
        /// </summary>
        public void DeleteParticle(int id)
        {
            // A backward loop keeps the remaining indices valid during removal, and each removed
            // particle lowers its generator's count.
            for (int i = l_ptcl.Count - 1; i >= 0; i--)
            {
                if (l_ptcl[i].GetId() == id)
                {
                    if (l_ptcl[i] != null) l_ptcl[i].Dispose();
                    l_ptcl.Remove(l_ptcl[i]);
                    GetGenerate(id).SubCount();
                }
            }
        }

        /// <summary>
        /// CallParticleDraw skips Draw while this is zero.
        /// </summary>
        public int GetPrclCount()
        {
            return l_ptcl.Count;
        }


        /// <summary>
        /// Private, so instances exist only in a_self. m_time starts at construction, so the first
        /// step is measured from then.
        /// </summary>
        private ParticleCtrl()
        {
            l_ptcl = new System.Collections.Generic.List<Particle>();
            m_time = CAb2System.GetTimer().Time;
        }
        /// <summary>
        /// Runs before ParticleCtrl is first used and sets up three controllers, an empty generator
        /// list, ids counting from 0, orthographic mode and depth testing on.
        /// </summary>
        static ParticleCtrl()
        {
            a_self = new ParticleCtrl[(int)Prio.PRIO_NUM];
            for (int i = 0; i < a_self.Length; i++)
            {
                a_self[i] = new ParticleCtrl();
            }
            l_gnrt = new System.Collections.Generic.List<ParticleGenerate>();
            m_gen_count = 0;
            offset_x = 0; offset_y = 0;
            // Calling SetOutLimit here sets Particle's cull bounds before any particle runs Exec.
            b_perspective = false; Particle.SetOutLimit(b_perspective);
            b_z_buffer = true;
        }
        private void ReleaseAll()
        {
            Release();
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ReleaseAll();
            }
        }
        public sealed override void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// パーティクル用タスククラス
    /// </summary>
    public class CallParticleDraw : DrawBase
    {
        /// <summary>
        /// One draw hook per controller, matched by index.
        /// </summary>
        private static CallParticleDraw[] a_self;
        private int m_prio;

        public static CallParticleDraw Get(int n) { return a_self[n]; }

        /// <summary>
        /// DrawTaskに登録
        /// </summary>
        public static void AddDrawTask(ParticleCtrl.Prio p, Prio prio)
        {
            // Links the hook to controller p and registers it with DrawTask at draw order prio.
            CallParticleDraw.a_self[(int)p].m_prio = (int)p;
            DrawTask.AddTask(CallParticleDraw.a_self[(int)p], prio);
        }

        /// <summary>
        /// 描画
        /// </summary>
        public override void Draw()
        {
            // Skipping an empty controller avoids changing projection and depth state when nothing
            // would be drawn.
            if (ParticleCtrl.Get(m_prio).GetPrclCount() > 0)
            {
                ParticleCtrl.Get(m_prio).Draw();
            }
        }
        static CallParticleDraw()
        {
            // Sized by PRIO_NUM so each index matches a ParticleCtrl. m_prio stays 0 until
            // AddDrawTask sets it.
            a_self = new CallParticleDraw[(int)ParticleCtrl.Prio.PRIO_NUM];
            for (int i = 0; i < a_self.Length; ++i) a_self[i] = new CallParticleDraw();
        }
    }
}
