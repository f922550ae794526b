/*
 * Checks the string extension methods that add an image or video processing step to an object
 * address through the x-oss-process query parameter. A step of the same kind already in the chain
 * is dropped, and the new step is appended last. The other steps keep their order.
 */
using QuasaRio.Aliyun.Storage;
using Xunit;

namespace QuasaRio.Aliyun.Tests
{
    public class ObjectStorageExpandTests
    {
        private const string Plain = "https://bucket.example.com/a.jpg";
        private const string Chained = "https://bucket.example.com/a.jpg?x-oss-process=image/crop,w_10,h_10,x_0,y_0/resize,h_100/rotate,90";

        [Fact]
        public void ImageZoomAppendsOrReplacesTheResizeStep()
        {
            // The arguments are width then height, but the step writes h before w, and lfit is the
            // default mode.
            Assert.Equal(Plain + "?x-oss-process=image/resize,m_lfit,h_200,w_300", Plain.ImageZoom(300, 200));
            Assert.Equal(Plain + "?x-oss-process=image/crop,w_10,h_10,x_0,y_0/rotate,90/resize,m_fixed,h_20,w_30", Chained.ImageZoom(30, 20, ImageZoomType.Fixed));
            // Other query parameters survive, still percent-encoded, but move behind
            // x-oss-process.
            Assert.Equal(Plain + "?x-oss-process=image/resize,m_lfit,h_200,w_300&v=2&Signature=a%2Fb", (Plain + "?v=2&x-oss-process=image/resize,h_100&Signature=a%2Fb").ImageZoom(300, 200));
        }

        [Fact]
        public void ImageTailorAppendsOrReplacesTheCropStep()
        {
            Assert.Equal(Plain + "?x-oss-process=image/crop,w_50,h_40,x_1,y_2", Plain.ImageTailor(50, 40, 1, 2));
            Assert.Equal(Plain + "?x-oss-process=image/resize,h_100/rotate,90/crop,w_50,h_40,x_1,y_2", Chained.ImageTailor(50, 40, 1, 2));
        }

        [Fact]
        public void ImageTailorWithGravitySendsTheMemberName()
        {
            // The gravity value is the enum member's name as written, so se and center go through
            // unchanged.
            Assert.Equal(Plain + "?x-oss-process=image/crop,w_50,h_40,x_0,y_0,g_se", Plain.ImageTailor(50, 40, 0, 0, ImageTailorType.se));
            Assert.Equal(Plain + "?x-oss-process=image/resize,h_100/rotate,90/crop,w_5,h_4,x_0,y_0,g_center", Chained.ImageTailor(5, 4, 0, 0, ImageTailorType.center));
        }

        [Fact]
        public void ImageRotateAppendsOrReplacesTheRotateStep()
        {
            Assert.Equal(Plain + "?x-oss-process=image/rotate,180", Plain.ImageRotate(180));
            Assert.Equal(Plain + "?x-oss-process=image/crop,w_10,h_10,x_0,y_0/resize,h_100/rotate,45", Chained.ImageRotate(45));
        }

        [Fact]
        public void VideoCutToImageAppendsOrReplacesTheSnapshotStep()
        {
            string video = "https://bucket.example.com/v.mp4";
            // With no format or size arguments, the snapshot uses png and w_0,h_0.
            Assert.Equal(video + "?x-oss-process=video/snapshot,t_5,f_png,w_0,h_0", video.VideoCutToImage(5));
            Assert.Equal(video + "?x-oss-process=video/watermark,x/snapshot,t_1,f_jpg,w_64,h_48",
                (video + "?x-oss-process=video/snapshot,t_9,f_png,w_0,h_0/watermark,x").VideoCutToImage(1, "jpg", 64, 48));
        }
    }
}
