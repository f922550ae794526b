/*
 * Drives IMNSMQ from AddAliyun through queue, topic and message calls. Each test instance gets its
 * own endpoint, so queues from one test never appear in another. The queue tests rely on first-in
 * first-out order, on a visibility timeout that hides a received message, and on a receipt handle
 * that stops working once the message is received again. The failures shown come back as false or
 * null, not exceptions.
 */
using Aliyun.MNS.Model;
using Microsoft.Extensions.DependencyInjection;
using QuasaRio.Aliyun.MNS;
using Xunit;

namespace QuasaRio.Aliyun.Tests
{
    /// <summary>
    /// IMNSMQ through AddAliyun on the MNS stand-in.
    /// </summary>
    public class MNSTests
    {
        /// <summary>
        /// The Guid makes each endpoint distinct. TopicName is the topic that CreateTopic,
        /// Subscribe, PublishMessage and DeleteTopic act on.
        /// </summary>
        private readonly IMNSMQ mns = Support.Aliyun(o => o.MNSMQOptions = new MNSMQOptions
        {
            AccessKeyId = "id", AccessKeySecret = "secret", Endpoint = "http://mns-" + Guid.NewGuid().ToString("N"), TopicName = "events",
        }).GetRequiredService<IMNSMQ>();

        [Fact]
        public async Task AQueueSendsReceivesAndDeletesMessages()
        {
            Assert.True(await mns.CreateQueue("orders"));
            Assert.True(await mns.SendMessag("orders", "first"));
            Assert.True(await mns.SendMessag("orders", "second"));

            var deleted = await mns.ReceiveMessage("orders");
            // Passing false leaves the message in the queue, so its ReceiptHandle is then needed
            // to delete it.
            var kept = await mns.ReceiveMessage("orders", false);

            Assert.Equal("first", deleted.Message.Body);
            Assert.Equal("second", kept.Message.Body);
            Assert.True(await mns.DeleteMessage("orders", kept.Message.ReceiptHandle));
            // The overload taking an int is not awaited, and it returns null once the queue is
            // empty.
            Assert.Null(mns.ReceiveMessage("orders", 1));
        }

        [Fact]
        public async Task TheQueuesVisibilityTimeoutAndMaximumSizeTakeEffect()
        {
            await mns.CreateQueue("slow", VisibilityTimeout: 1, MaximumMessageSize: 4);
            // Five bytes exceed MaximumMessageSize 4, so the send fails, while "work" fits
            // exactly.
            Assert.False(await mns.SendMessag("slow", "12345"));
            await mns.SendMessag("slow", "work");

            var first = mns.ReceiveMessage("slow", 0);
            // The longer wait outlasts the visibility timeout of 1, so the same message is
            // received again with a new handle. The first handle then no longer deletes it.
            var again = mns.ReceiveMessage("slow", 3);

            Assert.Equal(first.Message.Id, again.Message.Id);
            Assert.False(await mns.DeleteMessage("slow", first.Message.ReceiptHandle));
            Assert.True(await mns.DeleteMessage("slow", again.Message.ReceiptHandle));
        }

        [Fact]
        public async Task ATopicDeliversToTheSubscribedQueue()
        {
            await mns.CreateQueue("inbox");
            Assert.True(await mns.CreateTopic());
            Assert.True(await mns.Subscribe("inbox-sub", "inbox"));

            Assert.True(await mns.PublishMessage("published"));

            Assert.Equal("published", mns.ReceiveMessage("inbox", 1).Message.Body);
        }

        [Fact]
        public async Task MissingQueuesAndTopicsAndEmptyQueuesReportFailure()
        {
            await mns.CreateQueue("empty");
            Assert.Null(mns.ReceiveMessage("empty", 1));

            Assert.True(await mns.DeleteQueue(new DeleteQueueRequest("empty")));
            Assert.False(await mns.SendMessag("empty", "lost"));
            Assert.Null(await mns.ReceiveMessage("never-created"));
            Assert.True(await mns.DeleteTopic());
            Assert.False(await mns.PublishMessage("lost"));
        }
    }
}
