/*
 * Groups several animation parts that share one base position and a pool of motions from loaded
 * AnimFileData files. Motions are numbered across files in load order. SetAnimData and
 * ReleaseLastItem keep m_motion_num equal to the sum of the file counts, and AddPart turns a
 * global number into a file and local motion through SearchMotionFileNo. Exec, Draw, Play and
 * Pause fan out to every part, and Draw hands each part s_value so the object's position and
 * priority are added to the part's own. Parts start paused until Play is called.
 */
using System;

namespace ab2
{
    public class AnimObject : IDisposable
    {
        #region メンバ変数
        public BitFlag m_state;
        System.Collections.Generic.List<AnimPart> l_parts;
        System.Collections.Generic.List<AnimFileData> l_file;
        /// <summary>
        /// Next id handed out by AddPart; it only grows, so ids of deleted parts are not reused.
        /// </summary>
        int m_parts_id;
        int m_bx;
        int m_by;
        bool b_pause;
        /// <summary>
        /// Total motions across l_file, and the upper bound AddPart checks against.
        /// </summary>
        int m_motion_num;
        readonly DrawValue s_value = new DrawValue();
        #endregion

        #region Public メソッド
        public AnimObject()
        {
            l_parts = new System.Collections.Generic.List<AnimPart>();
            l_file = new System.Collections.Generic.List<AnimFileData>();
            s_value.x = 0;
            s_value.y = 0;
            s_value.prio = 7;
            s_value.rad = 0;
            s_value.rate = 1;
            s_value.alpha = 255;
            this.m_parts_id = 0;
            this.m_bx = 0;
            this.m_by = 0;
            this.b_pause = true;
            this.m_state = new BitFlag();
            this.m_motion_num = 0;
        }
        /// <summary>
        /// Returns the new file's index in l_file, or -1 when the file holds no motions; in that
        /// case the data is disposed and nothing is added.
        /// </summary>
        public int Load(string file)
        {
            AnimFileData a_data = new AnimFileData(file);
            if (a_data.GetNum() > 0)
            {
                return SetAnimData(a_data);
            }
            else
            {
                a_data.Dispose();
                return -1;
            }
        }
        /// <summary>
        /// Undoes the latest Load or SetAnimData: subtracts that file's motion count, disposes it
        /// and drops it from the list.
        /// </summary>
        public void ReleaseLastItem()
        {
            int release = l_file.Count - 1;
            m_motion_num -= l_file[release].GetNum();
            l_file[release].Dispose();
            l_file.Remove(l_file[release]);
        }
        public int SetAnimData(AnimFileData data)
        {
            m_motion_num += data.GetNum();
            l_file.Add(data);
            return (l_file.Count - 1);
        }
        /// <summary>
        /// Adds a part playing motion no, counted across all loaded files, and returns its id;
        /// -1 when no loaded file has that motion.
        /// </summary>
        public unsafe int AddPart(int no)
        {
            if (no < 0 || no >= m_motion_num)
            {
                return -1;
            }
            int file_no;
            int motion_no = no;
            // Maps the global number to a file index and a motion index inside that file; the
            // range check above makes the search stop on an existing file.
            SearchMotionFileNo(&file_no, &motion_no);
            AnimPart part = new AnimPart(l_file[file_no], m_parts_id, 0, 0, null, 0, b_pause);
            part.SetAnim(motion_no);
            l_parts.Add(part);
            // Returns the id given to this part, then advances the counter.
            return m_parts_id++;
        }
        public void Delete(int id)
        {
            // Removes only the first part with the id; the break leaves the loop right after
            // Remove, before the enumerator would see the changed list.
            foreach (AnimPart itr in l_parts)
            {
                if (itr.id == id)
                {
                    itr.Dispose();
                    l_parts.Remove(itr);
                    break;
                }

            }
        }
        public void RemoveAllParts()
        {
            foreach (AnimPart part in l_parts)
            {
                part.Dispose();
            }
            this.l_parts.Clear();
        }
        public void RemoveAllMotion()
        {
            foreach (AnimFileData itr in l_file)
            {
                itr.Dispose();
            }
            l_file.Clear();
            m_motion_num = 0;
        }
        public AnimPart GetAnimPart(int id)
        {
            foreach (AnimPart itr in l_parts)
            {
                if (itr.id == id)
                {
                    return itr;
                }
            }
            return null;
        }
       
        /// <summary>
        /// Returns true while paused; otherwise false only when every part's Exec reports it ended,
        /// which also holds with no parts (0 ended equals a count of 0).
        /// </summary>
        public bool Exec()
        {
            if (b_pause)
            {
                return true;
            }
            int ended = 0;
            foreach (AnimPart itr in l_parts)
            {
                if (!itr.Exec())
                {
                    ended++;
                    continue;
                }
            }

            return ended != l_parts.Count;
        }
        public void Draw()
        {
            foreach(AnimPart itr in l_parts)
            {
                itr.Draw(this.s_value);
            }
        }
        public void Play()
        {
            foreach (AnimPart itr in l_parts)
            {
                itr.Play();
            }
            this.b_pause = false;
        }
        /// <summary>
        /// Acts only when running, because AnimPart.Pause stamps the pause time again; a second
        /// call would move that stamp, and Play would then shift the parts' timers by only the
        /// later span.
        /// </summary>
        public void Pause()
        {
            if (!this.b_pause)
            {
                foreach (AnimPart itr in l_parts)
                {
                    itr.Pause();
                }
                this.b_pause = true;
            }
        }
        /// <summary>
        /// Restarts each part's current motion from its first frame; does nothing while paused.
        /// </summary>
        public void ReWind()
        {
            if (!this.b_pause)
            {
                foreach (AnimPart itr in l_parts)
                {
                    itr.SetAnim(itr.m_no);
                }
            }
        }
        public void SetPos(int x, int y)
        {
            s_value.x = x;
            s_value.y = y;
        }
        public unsafe void GetPos(int* x, int* y)
        {
            *x = s_value.x;
            *y = s_value.y;
        }
        public unsafe void GetSpotOff(int id, int* x, int* y)
        {
            GetAnimPart(id).GetSpotOff(x, y, s_value);
        }
        /// <summary>
        /// Sets the part's own offset, which Draw adds to the object position in s_value.
        /// </summary>
        public void SetPosPart(int id, int x, int y)
        {
            AnimPart rItem = GetAnimPart(id);
            if (rItem != null)
            {
                rItem.s_value.x = x;
                rItem.s_value.y = y;
            }
        }
        public bool IsEnd(int id)
        {
            AnimPart item = GetAnimPart(id);
            if (item != null)
            {
                return item.IsEnd();
            }
            return false;

        }
        /// <summary>
        /// Returns -1 when no part has the id.
        /// </summary>
        public float GetNowRate(int id)
        {
            AnimPart item = GetAnimPart(id);
            if (item != null)
            {
                return item.GetNowRate();
            }
            return -1;
        }
        public bool IsPause()
        {
            return b_pause;
        }
        public int GetMotionNum()
        {
            return m_motion_num;
        }
        public DrawValue GetValue()
        {
            return s_value;
        }
        /// <summary>
        /// Subtracts each file's count in turn until the remainder fits inside a file. Example with
        /// files of 3 and 5 motions and number 4: 4−3=1 moves on to file 1, then 1−5&lt;0 stops,
        /// giving file 1, motion 1.
        /// </summary>
        unsafe void SearchMotionFileNo(int* file_no, int* motion_no)
        {
            int rest_no = *motion_no;
            int pre_motion_num;
            int file_num;
            *file_no = 0;
            foreach (AnimFileData itr in l_file)
            {
                file_num = itr.GetNum();
                pre_motion_num = rest_no - file_num;
                if (pre_motion_num < 0)
                {
                    break;
                }
                rest_no = pre_motion_num;
                (*file_no)++;
            }
            *motion_no = rest_no;
        }
        #endregion

        #region IDisposable メンバ
        /// <summary>
        /// Frees the files first, then disposes and clears the parts.
        /// </summary>
        void ReleaseResources()
        {
            this.RemoveAllMotion();
            this.RemoveAllParts();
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
