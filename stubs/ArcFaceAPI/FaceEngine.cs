// Stand-in for the ArcSoft face SDK wrapper (ArcFaceAPI): the native engine and its licence server are not here,
// so online activation always refuses and the engine never starts; no face is ever detected.
using System;
using System.Drawing;

namespace ArcFaceAPI
{
    public class FaceEngine
    {
        /// <summary>未激活：许可被拒绝，引擎不可用</summary>
        internal const int NotActivated = -1;

        /// <summary>在线激活：本替身没有许可服务器，总是拒绝</summary>
        public int ASFOnlineActivation(string appId, string sdkKey) => NotActivated;

        /// <summary>初始化引擎：未激活时失败</summary>
        public int ASFInitEngine(int detectMode, int detectFaceOrientPriority, int detectFaceScaleVal, int detectFaceMaxNum, int combinedMask) => NotActivated;

        /// <summary>引擎是否可用</summary>
        public bool GetEngineStatus() => false;

        /// <summary>人脸检测：引擎不可用，检测不到人脸</summary>
        public int ASFDetectFacesEx(Image image, out Entity.MultiFaceInfo multiFaceInfo)
        {
            multiFaceInfo = new Entity.MultiFaceInfo();
            return NotActivated;
        }
    }
}

namespace ArcFaceAPI.ArcFunction
{
    public static class ASFFunctions
    {
        /// <summary>释放引擎：本替身从未创建引擎，无可释放</summary>
        public static void ASFUninitEngine(IntPtr pEngine) { }
    }
}

namespace ArcFaceAPI.Common
{
    public static class ArcFaceActivation
    {
        /// <summary>应用 ID 与 SDK 密钥：未配置</summary>
        public const string ArcAPP_ID = "", ArcFDKey64 = "", ArcFDKey32 = "";
        /// <summary>检测模式：图片</summary>
        public const int DetectMode = 0;
        /// <summary>人脸角度：仅正向</summary>
        public const int ImageDetectFaceOrientPriority = 0;
        /// <summary>最小人脸比例（图片长边/人脸框长边）</summary>
        public const int DetectFaceScaleVal = 16;
        /// <summary>最多检测人脸数</summary>
        public const int DetectFaceMaxNum = 1;
        /// <summary>功能组合：检测 | 年龄 | 性别</summary>
        public const int CombinedMask = 1 | 2 | 4;
    }
}

namespace ArcFaceAPI.Entity
{
    public class MultiFaceInfo { public int faceNum; }

    public class AgeInfo { public int[] ageArray; }

    public class GenderInfo { public int[] genderArray; }
}

namespace ArcFaceAPI.Model
{
    /// <summary>人脸识别结果</summary>
    public class ArcStudentModel
    {
        public int Age { get; set; }
        /// <summary>1 男，2 女</summary>
        public int Gender { get; set; }
        public string RaceType { get; set; }
    }
}
