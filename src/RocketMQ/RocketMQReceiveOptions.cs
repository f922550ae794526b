/*
 * Receive-loop settings: the pause between passes in milliseconds and a message count that
 * defaults to one.
 */
namespace QuasaRio.Aliyun.RocketMQ
{
    public class RocketMQReceiveOptions
    {

        public int SpaceTime = 0;
        public int ReceiveMessageNumber = 1;
    }
}
