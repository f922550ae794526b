namespace QuasaRio.Aliyun.Logistics
{
    /// <summary>
    /// Endpoint base and app code for the face and ID-card comparison API.
    /// </summary>
    public class FaceIdCardOptions
    {
        public string ApiUrl { get; set; }
        public string AppCode { get; set; }
        /// <summary>
        /// Base of the liveness check API, used by NewFaceIdCard's liveness calls.
        /// </summary>
        public string LifeCheckApiUrl { get; set; }
    }
}
