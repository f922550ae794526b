/*
 * Outcome of a face and ID card comparison, with the service's message.
 */
namespace QuasaRio.Aliyun.FaceIdCard.Models
{
    public class FaceIdCardResult
    {

        public bool IsPass {get;set;}
        public string Message {get;set;}

    }
}
