/*
 * Extension methods that register Aliyun-backed services in the dependency injection container.
 * Most take an optional configure action routed through `ConfigureIfGiven`, add the HTTP client
 * factory where the service calls web APIs, and register the implementation as a singleton.
 * `AddAliyun` registers the core set that reads `AliyunOptions` and returns the `Aliyun` wrapper,
 * which `AddRocketMQMonitor` then extends. The logging overloads switch on `Activity` tracking and
 * add `AliyunLoggerProvider`. The monitor methods pair a transient handler with a hosted
 * background service.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuasaRio.Aliyun.AFS;
using QuasaRio.Aliyun.FaceIdCard;
using QuasaRio.Aliyun.Logistics;
using QuasaRio.Aliyun.Logs;
using QuasaRio.Aliyun.Logs.Logger;
using QuasaRio.Aliyun.Market;
using QuasaRio.Aliyun.MNS;
using QuasaRio.Aliyun.MobileTransfer;
using QuasaRio.Aliyun.OCR;
using QuasaRio.Aliyun.OCR.CardOcrService;
using QuasaRio.Aliyun.RabbitMQ;
using QuasaRio.Aliyun.RabbitMQ.RabbitMQMonitorBackgroundService;
using QuasaRio.Aliyun.RealName;
using QuasaRio.Aliyun.Redis;
using QuasaRio.Aliyun.RocketMQ;
using QuasaRio.Aliyun.RocketMQ.RocketMQMonitorBackgroundService;
using QuasaRio.Aliyun.STS;
using QuasaRio.Aliyun.Storage;
using QuasaRio.Aliyun.AFS2;
using Microsoft.Extensions.Configuration;


namespace QuasaRio.Aliyun
{
    /// <summary>
    /// 阿里云SDK扩展类
    /// </summary>
    public static class AliyunExpand
    {
        /// <summary>
        /// Configures the options only when an action is given; without one they come from other
        /// registrations or their defaults.
        /// </summary>
        internal static IServiceCollection ConfigureIfGiven<TOptions>(this IServiceCollection services, Action<TOptions>? options) where TOptions : class
        {
            // With a null action nothing is added, so `IOptions<TOptions>` yields whatever other
            // `Configure` calls set, or else an instance with default property values.
            if (options != null)
            {
                services.Configure(options);
            }
            return services;
        }

        /// <summary>
        /// 添加阿里云SDK
        /// </summary>
        /// <param name="services"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public static Aliyun AddAliyun(this IServiceCollection services, Action<AliyunOptions>? options = null)
        {
            // One `AliyunOptions` instance serves every service below, and each constructor reads
            // only its own section. `ObjectStorage`, for example, dereferences `StorageOptions`
            // when it is built, so that section must be set before the service is resolved.
            services.ConfigureIfGiven(options);
            // Makes `IHttpClientFactory` available to services in this library that call HTTP
            // APIs.
            services.AddHttpClient();

            // Singletons are created once per container, on first resolve, so constructors such as
            // `ObjectStorage` and `ClientCertificate` build their SDK clients only once.
            services.AddSingleton<IObjectStorage, ObjectStorage>();//OSS
            services.AddSingleton<IRedis, Redis.Redis>();//redis

            services.AddSingleton<IRocketMQProducer, RocketMQProducer>();//rockermq
            services.AddSingleton<IViolationQuery, ViolationQuery>();//违章查询
            services.AddSingleton<IMNSMQ, MNSMQ>();//MNS
            services.AddSingleton<AFS.IAFS, AFS.AFS>();//阿里风控


            services.AddSingleton<IOcrIDCard, OcrIDCard>();//阿里身份证识别
            services.AddSingleton<IClientCertificate, ClientCertificate>();
            // Returns the wrapper instead of the collection so that the wrapper-only extension
            // `AddRocketMQMonitor` can follow in the same chain.
            return new Aliyun { Service = services };
        }


        /// <summary>
        /// 添加日志服务
        /// </summary>
        /// <param name="builder"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public static ILoggingBuilder AddAliyun(this ILoggingBuilder builder, Action<LogsOptions>? options = null)
        {
            // Adds the current `Activity` span, trace and parent ids, trace state, flags, tags and
            // baggage to each log scope, so providers that read scopes can attach them to entries.
            builder.Configure(e =>
            {
                e.ActivityTrackingOptions = ActivityTrackingOptions.SpanId
                       | ActivityTrackingOptions.TraceId
                       | ActivityTrackingOptions.ParentId
                       | ActivityTrackingOptions.TraceState
                       | ActivityTrackingOptions.TraceFlags
                       | ActivityTrackingOptions.Tags
                       | ActivityTrackingOptions.Baggage;
            });
            builder.Services.ConfigureIfGiven(options);
            // Added as one more `ILoggerProvider`, so entries reach it alongside any providers
            // already registered rather than replacing them.
            builder.Services.AddSingleton<ILoggerProvider, AliyunLoggerProvider>();
            return builder;
        }
        /// <summary>
        /// 添加日志服务
        /// </summary>
        /// <param name="builder"></param>
        /// <param name="configuration"></param>
        /// <returns></returns>
        public static ILoggingBuilder AddAliyun(this ILoggingBuilder builder, IConfiguration configuration)
        {
            // Sets the same tracking flags as the action overload. The two overloads differ only
            // in how `LogsOptions` are supplied.
            builder.Configure(options =>
            {
                options.ActivityTrackingOptions = ActivityTrackingOptions.SpanId
                       | ActivityTrackingOptions.TraceId
                       | ActivityTrackingOptions.ParentId
                       | ActivityTrackingOptions.TraceState
                       | ActivityTrackingOptions.TraceFlags
                       | ActivityTrackingOptions.Tags
                       | ActivityTrackingOptions.Baggage;
            });
            // Binds `LogsOptions` from the given configuration section, matching keys to property
            // names.
            builder.Services.Configure<LogsOptions>(configuration);
            builder.Services.AddSingleton<ILoggerProvider, AliyunLoggerProvider>();
            return builder;
        }

        /// <summary>
        /// 添加RabbitMQ服务
        /// </summary>
        /// <param name="services"></param>
        /// <returns></returns>
        public static IServiceCollection AddRabbitMQ(this IServiceCollection services, Action<RabbitMQOptions>? options = null)
        {
            // RabbitMQ settings live in their own options type rather than in `AliyunOptions`, so
            // this works without `AddAliyun`.
            services.ConfigureIfGiven(options);
            services.AddSingleton<IRabbitMQProducer, RabbitMQProducer>();
            return services;
        }

        /// <summary>
        /// RabbitMQ消息监听
        /// </summary>
        /// <param name="services"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public static IServiceCollection AddRabbitMQMonitor<T>(this IServiceCollection services, Action<RabbitMQMonitorBackgroundServiceOptions>? options = null) where T : IRabbitMQMonitor
        {
            services.ConfigureIfGiven(options);
            // Transient, so each resolve creates a new handler. Calling this again with another
            // `T` adds a second entry, and resolving a single `IRabbitMQMonitor` returns the last
            // one registered.
            services.AddTransient(typeof(IRabbitMQMonitor), typeof(T));
            // `AddHostedService` registers through `TryAddEnumerable`, so repeated calls do not
            // add a second `RabbitMQMonitorBackgroundService`.
            services.AddHostedService<RabbitMQMonitorBackgroundService>();
            return services;
        }

        /// <summary>
        /// RocketMQ消息监听
        /// </summary>
        /// <param name="aliyun"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public static Aliyun AddRocketMQMonitor<T>(this Aliyun aliyun, Action<RocketMQMonitorBackgroundServiceOptions>? options = null) where T : IRocketMQMonitor
        {
            // Works on the collection held by the wrapper from `AddAliyun`, so `AddAliyun` has to
            // be called first to obtain that wrapper.
            aliyun.Service.ConfigureIfGiven(options);
            // As with RabbitMQ, the handler is transient, and a later registration of another `T`
            // is what a single resolve of `IRocketMQMonitor` returns.
            aliyun.Service.AddTransient(typeof(IRocketMQMonitor), typeof(T));
            aliyun.Service.AddHostedService<RocketMQMonitorBackgroundService>();
            return aliyun;
        }



        /// <summary>
        /// 实名认证
        /// https://market.aliyun.com/products/57126001/cmapi029912.html?spm=5176.2020520132.101.3.64ae7218nyzoD8&innerSource=search_%E8%BA%AB%E4%BB%BD%E8%AF%81%E4%BA%8C%E8%A6%81%E7%B4%A0%E6%A0%A1%E9%AA%8C#sku=yuncode7112600008
        /// 此方法不用了，使用v2版本
        /// </summary>
        /// <param name="services"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public static IServiceCollection AddRealNameAuth(this IServiceCollection services, Action<RealNameAuthOptions>? options = null)
        {
            services.ConfigureIfGiven(options);
            services.AddHttpClient();
            // Shares `IRealNameAuth` with `AddRealNameAuthV2`. If both are called, resolving the
            // interface returns the one registered last.
            services.AddSingleton<IRealNameAuth, RealNameAuth>();
            return services;
        }




        /// <summary>
        /// 获取手机号码运营商接口  https://market.aliyun.com/detail/cmapi025620
        /// 根据手机号码查询运营商
        /// 根据手机号码获取手机运营商，包括中国移动、中国联通和中国电信
        /// </summary>
        /// <param name="services"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public static IServiceCollection AddMobileTransferValidate(this IServiceCollection services, Action<MobileTransferOptions>? options = null)
        {
            services.ConfigureIfGiven(options);
            services.AddHttpClient();
            // Both `MobileTransferValidate` and `MobileTransferValidate2` take
            // `MobileTransferOptions`, so switching between the two methods needs no change to
            // configuration.
            services.AddSingleton<IMobileTransferValidate, MobileTransferValidate>();
            return services;
        }

        /// <summary>
        /// 获取手机号码运营商接口  https://market.aliyun.com/detail/cmapi025620
        /// 根据手机号码查询运营商
        /// 根据手机号码获取手机运营商，包括中国移动、中国联通和中国电信
        /// </summary>
        /// <param name="services"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public static IServiceCollection AddMobileTransferValidate2(this IServiceCollection services, Action<MobileTransferOptions>? options = null)
        {
            services.ConfigureIfGiven(options);
            services.AddHttpClient();
            // Same interface as `AddMobileTransferValidate`. When both are called, a single
            // resolve returns whichever was registered later.
            services.AddSingleton<IMobileTransferValidate, MobileTransferValidate2>();
            return services;
        }




        /// <summary>
        /// 实名认证 身份证二要素核验 API
        /// https://market.cloud.tencent.com/products/39863?source=UCloud
        /// https://market.aliyun.com/products/57126001/cmapi00037384.html?spm=5176.2020520132.101.2.2bcd25ecGdwq6q&innerSource=search_%E5%AE%9E%E5%90%8D%E8%AE%A4%E8%AF%81#sku=yuncode19184500005
        /// </summary>
        /// <param name="services"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public static IServiceCollection AddRealNameAuthV2(this IServiceCollection services, Action<RealNameAuthOptions>? options = null)
        {
            services.ConfigureIfGiven(options);
            services.AddHttpClient();
            // Uses the same `RealNameAuthOptions` as the first version, so existing settings carry
            // over when switching to this registration.
            services.AddSingleton<IRealNameAuth, RealNameAuthV2>();
            return services;
        }

        /// <summary>
        /// 阿里风控
        /// </summary>
        /// <param name="services"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public static IServiceCollection AddAFS2(this IServiceCollection services, Action<AFS2.AFSOptions>? options = null)
        {
            services.ConfigureIfGiven(options);
            services.AddHttpClient();
            // Uses the separate `AFS2` interface and options, so it can sit beside the `AFS`
            // service that `AddAliyun` registers without either replacing the other.
            services.AddSingleton<AFS2.IAFS, AFS2.AFS>();
            return services;
        }



        /// <summary>
        /// 物流查询
        /// https://market.aliyun.com/products/57124001/cmapi026773.html?spm=5176.2020520132.101.2.58bc7218AogLD7&innerSource=search_%E7%89%A9%E6%B5%81#sku=yuncode5677300000
        /// </summary>
        /// <param name="services"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public static IServiceCollection AddLogistics(this IServiceCollection services, Action<LogisticsOptions>? options = null)
        {
            services.ConfigureIfGiven(options);
            services.AddHttpClient();
            services.AddSingleton<ILogistics, Logistics.Logistics>();
            return services;
        }


        /// <summary>
        /// 人脸图片和身份证号二要素核验接口
        /// https://market.aliyun.com/detail/cmapi026181 （接口已经废弃）
        /// </summary>
        /// <param name="services"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public static IServiceCollection AddFaceIdCard(this IServiceCollection services, Action<Logistics.FaceIdCardOptions>? options = null)
        {
            services.ConfigureIfGiven(options);
            services.AddHttpClient();
            // Registered with `FaceIdCardOptions` from the `Logistics` namespace, which is the
            // type its configure action fills.
            services.AddSingleton<IFaceIdCard, FaceIdCard.FaceIdCard>();
            return services;
        }


        /// <summary>
        /// 阿里云日志服务
        /// API：https://help.aliyun.com/zh/sls/developer-reference/api-overview
        /// </summary>
        /// <param name="services"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public static IServiceCollection AddAliyunLogs(this IServiceCollection services, Action<LogsManagerOptions> options)
        {
            // Unlike the other methods, the action here is required and goes straight to
            // `services.Configure`, so a null argument is not skipped.
            services.Configure(options);
            services.AddHttpClient();
            services.AddSingleton<ILogs, Logs.Logs>();
            // `ExceptionLogs` is registered together with `ILogs`, so both become available from
            // this one call.
            services.AddSingleton<IExceptionLogs, ExceptionLogs>();
            return services;
        }

    }
}
