namespace Selnevel.RecordedVideoUtility.Data
{
    /// <summary>
    /// SDカード内にある録画ファイルのデータクラス
    /// </summary>
    public class SDMoiveData : BaseMovieData
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SDMoiveData()
        {
        }
    }
}
