using System.Runtime.Serialization.Json;

namespace DorreTor.Api
{
    /// <summary>
    /// No DataContract attribute, so the JSON serializer maps public fields and properties alike by
    /// their exact lowercase names.
    /// </summary>
    public class ApiGame : ApiBase
    {
        /// <summary>
        /// 状态,0|1,开始|结束
        /// </summary>
        public int state { get; set; }

        /// <summary>
        /// 游戏关卡信息
        /// </summary>
        public string info { get; set; }


        /// <summary>
        /// 登录总人数
        /// </summary>
        public int headcount;

        /// <summary>
        /// 最佳时间
        /// </summary>
        public string best_time;

        /// <summary>
        /// 最佳步骤数
        /// </summary>
        public string best_step;
        /// <summary>
        /// 最佳玩家昵称(步奏)
        /// </summary>
        public string nickname;
        /// <summary>
        /// 最佳步数玩家排名
        /// </summary>
        public int step_ranking;
        /// <summary>
        /// 最佳时间玩家排名
        /// </summary>
        public int time_ranking;
    }
}
