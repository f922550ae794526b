using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRio.Aliyun.Storage
{
    /// <summary>
    /// 对地址图片做一些处理
    /// 官方文档 ： https://help.aliyun.com/zh/oss/developer-reference/image-processing-23?spm=a2c4g.11186623.0.0.2a9d67e77rTvX0
    /// </summary>

    /// <summary>
    /// 对象存储扩展
    /// </summary>
    public static class ObjectStorageExpand
    {
        /// <summary>
        /// Splits a query into its x-oss-process parameter, as "?x-oss-process=...", and the other
        /// parameters, each led by "&amp;" and kept as they are.
        /// </summary>
        private static (string process, string others) SplitQuery(string query)
        {
            var parameters = query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries);
            return (string.Concat(parameters.Where(p => p.StartsWith("x-oss-process=")).Take(1).Select(p => "?" + p)),
                string.Concat(parameters.Where(p => !p.StartsWith("x-oss-process=")).Select(p => "&" + p)));
        }

        /// <summary>
        /// 对图片缩放处理
        /// 按指定大小缩放图片url.ImageZoom(200, 200);
        /// 完整链接: https://image-demo-cn-hangzhou.oss-cn-hangzhou.aliyuncs.com/example.jpg?x-oss-process=image/resize,h_100
        /// 缩放类型（ImageZoomType）参考 https://help.aliyun.com/zh/oss/user-guide/resize-images
        /// </summary>
        /// <param name="url"></param>
        /// <param name="w">如果仅设置了参数w，表示将图片等比缩放为宽度为指定宽度的图片。</param>
        /// <param name="h">如果仅设置了参数h，表示将图片等比缩放为高度为指定高度的图片。</param>
        /// <returns></returns>
        public static string ImageZoom(this string url, int w, int h, ImageZoomType zoomType = ImageZoomType.Lfit)
        {
            //支持的图片格式
            //https://help.aliyun.com/zh/oss/user-guide/supported-image-formats
            //格式转换图片格式如下：
            //AVIF, BMP, GIF, HEIC, ICO, JPEG, PNG, PVG, SVG, TIFF, WEBP
            string newUrl = url;

            // Throws UriFormatException for relative or malformed URLs.
            Uri newUri = new Uri(url);

            if (!string.IsNullOrEmpty(newUri.Query))
            {
                // Strips the existing query so that the processing chain can be rebuilt; its other
                // parameters are put back after the chain.
                newUrl = url.Replace(newUri.Query, "");
            }

            // The existing image chain is split into steps so that other steps survive. For
            // "a.jpg?x-oss-process=image/crop,w_10/resize,h_100", the steps are "crop,w_10" and
            // "resize,h_100".
            var (process, others) = SplitQuery(newUri.Query);
            var queryList = process.Replace("?x-oss-process=image/", "")
                .Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries)
                .ToList();

            // This is a substring match, and only the first matching step is removed.
            var zoomStr = queryList.FirstOrDefault(p => p.IndexOf("resize") != -1);

            if (!string.IsNullOrEmpty(zoomStr))
            {
                queryList.Remove(zoomStr);
            }

            // The new resize step goes last. The example above becomes
            // "image/crop,w_10/resize,m_lfit,h_200,w_200", so it runs after the other steps.
            queryList.Add($"resize,m_{zoomType.ToString().ToLower()},h_{h},w_{w}");

            return newUrl + "?x-oss-process=image/" + string.Join("/", queryList) + others;
        }

        /// <summary>
        /// 图片裁剪
        /// </summary>
        /// <param name="url">资源地址</param>
        /// <param name="w">必选	目标裁剪图的宽，取值为（0，图片宽度）之间的整数，单位为像素。</param>
        /// <param name="h">必选	目标裁剪图的高，取值为（0，图片高度）之间的整数，单位为像素。</param>
        /// <param name="x">必选	从原图x坐标开始裁剪。默认以图片左上角为原点坐标（0，0），向右为x正方向，取值范围是（0，原图宽度）之间的整数，单位为像素。</param>
        /// <param name="y">必选	从原图y坐标开始裁剪。默认以图片左上角为原点坐标（0，0），向下为y正方向，取值范围是（0，原图高度）之间的整数，单位为像素。</param>
        public static string ImageTailor(this string url, int w, int h, int x, int y)
        {
            string newUrl = url;

            Uri newUri = new Uri(url);

            if (!string.IsNullOrEmpty(newUri.Query))
            {
                newUrl = url.Replace(newUri.Query, "");
            }

            // Same rebuild as ImageZoom; every step other than crop is kept in its original order.
            var (process, others) = SplitQuery(newUri.Query);
            var queryList = process.Replace("?x-oss-process=image/", "")
                .Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries)
                .ToList();

            var tailorStr = queryList.FirstOrDefault(p => p.IndexOf("crop") != -1);

            if (!string.IsNullOrEmpty(tailorStr))
            {
                queryList.Remove(tailorStr);
            }

            // Any earlier crop step is replaced, and the new one is appended at the end of the
            // chain.
            queryList.Add($"crop,w_{w},h_{h},x_{x},y_{y}");

            return newUrl + "?x-oss-process=image/" + string.Join("/", queryList) + others;

        }

        /// <summary>
        /// 图片裁剪
        /// </summary>
        /// <param name="url">资源地址</param>
        /// <param name="w">必选	目标裁剪图的宽，取值为（0，图片宽度）之间的整数，单位为像素。</param>
        /// <param name="h">必选	目标裁剪图的高，取值为（0，图片高度）之间的整数，单位为像素。</param>
        /// <param name="x">可选	从原图x坐标开始裁剪。默认以图片左上角为原点坐标（0，0），向右为x正方向，取值范围是（0，原图宽度）之间的整数，单位为像素。</param>
        /// <param name="y">可选	从原图y坐标开始裁剪。默认以图片左上角为原点坐标（0，0），向下为y正方向，取值范围是（0，原图高度）之间的整数，单位为像素。</param>
        /// <param name="tailorType">裁剪的方式</param>
        public static string ImageTailor(this string url, int w, int h, int x, int y, ImageTailorType tailorType)
        {
            string newUrl = url;

            Uri newUri = new Uri(url);

            if (!string.IsNullOrEmpty(newUri.Query))
            {
                newUrl = url.Replace(newUri.Query, "");
            }

            var (process, others) = SplitQuery(newUri.Query);
            var queryList = process.Replace("?x-oss-process=image/", "")
                .Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries)
                .ToList();

            var tailorStr = queryList.FirstOrDefault(p => p.IndexOf("crop") != -1);

            if (!string.IsNullOrEmpty(tailorStr))
            {
                queryList.Remove(tailorStr);
            }

            // The gravity value is the enum member name exactly as declared.
            queryList.Add($"crop,w_{w},h_{h},x_{x},y_{y},g_{tailorType.ToString()}");

            return newUrl + "?x-oss-process=image/" + string.Join("/", queryList) + others;

        }



        /// <summary>
        /// 图片旋转
        /// </summary>
        /// <param name="url"></param>
        /// <param name="angle">旋转角度。取值范围：0~360。单位为度。</param>
        /// <returns></returns>
        public static string ImageRotate(this string url, int angle)
        {
            string newUrl = url;

            Uri newUri = new Uri(url);

            if (!string.IsNullOrEmpty(newUri.Query))
            {
                newUrl = url.Replace(newUri.Query, "");
            }

            var (process, others) = SplitQuery(newUri.Query);
            var queryList = process.Replace("?x-oss-process=image/", "")
                .Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries)
                .ToList();

            var tailorStr = queryList.FirstOrDefault(p => p.IndexOf("rotate") != -1);

            if (!string.IsNullOrEmpty(tailorStr))
            {
                queryList.Remove(tailorStr);
            }

            // Any earlier rotate step is replaced, and the angle is appended last.
            queryList.Add($"rotate,{angle}");

            return newUrl + "?x-oss-process=image/" + string.Join("/", queryList) + others;

        }




        /// <summary>
        /// 视频截帧
        /// </summary>
        /// <param name="url"></param>
        /// <param name="time">	必选	截帧时间，单位为秒。取值范围：大于等于0且小于视频的时长。</param>
        /// <param name="imageType">可选	截帧后生成图片的文件格式。取值范围：jpg和png。默认值：jpg</param>
        /// <param name="w">可选	输出图的宽度。取值范围：0~视频图像宽度。输出图片的宽度，单位为像素。如果不指定w和h并且t值大于0， 则输出视频原始分辨率的图片；如果是指定时间为0且未指定w和h，则输出封面图的原始分辨率。</param>
        /// <param name="h">可选	输出图的高度。取值范围：0~视频图像高度。注意： 如果仅指定w和h其中一个参数，则视频会自动进行等比缩放输出图像；输出图片的高度，单位为像素。如果不指定w和h并且t值大于0， 则输出视频原始分辨率的图片；如果是指定时间为0且未指定w和h，则输出封面图的原始分辨率。</param>
        /// <returns></returns>
        public static string VideoCutToImage(this string url, int time, string imageType = "png", int w = 0, int h = 0)
        {
            //imageType 支持 jpg 和 png
            string newUrl = url;

            Uri newUri = new Uri(url);

            if (!string.IsNullOrEmpty(newUri.Query))
            {
                newUrl = url.Replace(newUri.Query, "");
            }

            // Video processing uses the "video/" prefix; an "image/" chain is not recognised here.
            var (process, others) = SplitQuery(newUri.Query);
            var queryList = process.Replace("?x-oss-process=video/", "")
                .Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries)
                .ToList();

            var snapshotStr = queryList.FirstOrDefault(p => p.IndexOf("snapshot") != -1);

            if (!string.IsNullOrEmpty(snapshotStr))
            {
                queryList.Remove(snapshotStr);
            }

            // When they are left at their defaults, w_0 and h_0 are still sent. f_ takes imageType
            // as given.
            queryList.Add($"snapshot,t_{time},f_{imageType},w_{w},h_{h}");

            return newUrl + "?x-oss-process=video/" + string.Join("/", queryList) + others;
        }



    }
}
