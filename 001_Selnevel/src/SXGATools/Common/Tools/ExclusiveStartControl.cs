/*
 * Stops a second copy of the tool from starting by owning a named mutex. Start tries to create and
 * take it once per instance, and End releases and closes it. Start returns true only when this
 * call created the mutex; a repeat call while one is held returns false without trying again.
 */
using System.Threading;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// ツールの重複起動を許可しないようにするためのクラスです。
    /// </summary>
    public class ExclusiveStartControl
    {
        private Mutex mutex;

        public string MutexName { get; set; }

        /// <summary>
        /// インスタンスを初期化します。
        /// </summary>
        public ExclusiveStartControl()
        {
            this.MutexName = "VB Administrator Tools";
        }

        /// <summary>
        /// 排他制御を開始します。
        /// </summary>
        /// <returns>ミューテックスを新たに作成して所有できたときはtrue。既に作成済みのときはfalse。</returns>
        public bool Start()
        {
            bool result = false;

            if (this.mutex == null)
            {
                // With initiallyOwned true, ownership is granted only when this call created the
                // mutex.
                this.mutex = new Mutex(true, this.MutexName, out result);
            }

            return result;
        }

        /// <summary>
        /// 排他制御を終了します。
        /// </summary>
        public void End()
        {
            if (this.mutex != null)
            {
                try
                {
                    if (this.mutex.WaitOne(0))
                    {
                        this.mutex.ReleaseMutex();
                    }
                }
                catch (AbandonedMutexException)
                {
                    // AbandonedMutexException means this wait took ownership from a holder that
                    // ended without releasing, so it is released here.
                    this.mutex.ReleaseMutex();
                }

                this.mutex.Close();
                this.mutex = null;
            }
        }
    }
}
