/*
 * Handles a batch of received queue messages, returning a list of strings.
 */
using Aliyun.MQ.Model;
using System.Collections.Generic;
namespace QuasaRio.Aliyun.RocketMQ
{
    public interface IRocketMQConsumer
    {
        List<string> ReceiveMessage(List<Message> messages);
    }
}
