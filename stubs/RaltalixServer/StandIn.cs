/*
 * Stand-in for the app's API server: builds and starts it. Core's services (BoardService,
 * TaskQueries, PlanService with the default free-plan limits) run over the in-memory repositories,
 * one set per request for the person of its bearer token; the stand-in's own TaskService,
 * TemplateService and BoardQueries fill in where Core has no service. Replies use Core's wire
 * JSON options (ApiJson). It listens on the address given, or on --urls when that is passed.
 * Webhook deliveries go out from WebhookSender, a background service beside it.
 * Comments, task links, attachments, notifications and automations are the stand-in's own
 * services too; checklists, people and bulk changes run through Core's.
 */
using Raltalix.Core.Api;
using Raltalix.Core.Automations;
using Raltalix.Core.Integrations;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Plans;
using Raltalix.Core.Services;

namespace Raltalix.Server;

public sealed class StandIn : IAsyncDisposable
{
    public required WebApplication App { get; init; }

    /// <summary>Where it listens, with a trailing slash, as the client's base address wants it.</summary>
    public required Uri Address { get; init; }

    /// <summary>Builds and starts the stand-in; port 0 takes a free one.</summary>
    public static StandIn Start(string url = "http://127.0.0.1:0", params string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.WebHost.UseUrls(builder.Configuration["urls"] ?? url);
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        builder.Services.ConfigureHttpJsonOptions(o =>
        {
            foreach (var converter in ApiJson.Options.Converters)
                o.SerializerOptions.Converters.Add(converter);
        });
        AddServices(builder.Services);

        var app = builder.Build();
        app.UseErrorReplies();
        app.UseBearer();
        app.MapAuth();
        app.MapAccount();
        app.MapBoards();
        app.MapTasks();
        app.MapTemplates();
        app.MapChecklists();
        app.MapComments();
        app.MapLinks();
        app.MapPeople();
        app.MapTaskBulk();
        app.MapAttachments();
        app.MapNotifications();
        app.MapAutomations();
        app.MapWebhooks();
        app.MapImport();
        app.MapStats();
        app.MapCompany();
        app.MapConnections();
        app.MapProfile();
        app.MapPushDevices();
        app.MapOps();

        app.StartAsync().GetAwaiter().GetResult();
        return new StandIn { App = app, Address = new Uri(app.Urls.First().TrimEnd('/') + "/") };
    }

    private static void AddServices(IServiceCollection services)
    {
        services.AddSingleton<Store>();
        services.AddSingleton<IClock, UtcClock>();
        services.AddSingleton(new PlanLimits());
        services.AddScoped<RequestUser>();
        services.AddScoped<ICurrentUserContext>(sp => sp.GetRequiredService<RequestUser>());
        services.AddScoped<IUnitOfWork, UnitOfWork>();
        services.AddScoped<IChangeFeed, ChangeFeed>();
        services.AddScoped<IWebhookRepository, WebhookRepository>();
        services.AddScoped<IWebhookOutbox>(sp => new PlanAwareWebhookOutbox(sp.GetRequiredService<IWebhookRepository>(), sp.GetRequiredService<PlanService>()));
        services.AddScoped<IActivityLogRepository, ActivityLogRepository>();
        services.AddScoped<IUserRepository, UserRepository>();
        services.AddScoped<IPlanRepository, PlanRepository>();
        services.AddScoped<IBoardRepository, BoardRepository>();
        services.AddScoped<IBoardColumnRepository, BoardColumnRepository>();
        services.AddScoped<ILabelRepository, LabelRepository>();
        services.AddScoped<IBoardFieldRepository, BoardFieldRepository>();
        services.AddScoped<ITaskRepository, TaskRepository>();
        services.AddScoped<ITemplateRepository, TemplateRepository>();
        services.AddScoped<IImportRepository, ImportRepository>();
        services.AddScoped<PlanService>();
        services.AddScoped<IBoardService, BoardService>();
        services.AddScoped<IBoardQueries, BoardQueries>();
        services.AddScoped<ITaskQueries, TaskQueries>();
        services.AddScoped<ITaskService, TaskService>();
        services.AddScoped<ITemplateService, TemplateService>();
        services.AddHttpContextAccessor();
        services.AddScoped<IChecklistRepository, ChecklistRepository>();
        services.AddScoped<ICommentRepository, CommentRepository>();
        services.AddScoped<ITaskLinkRepository, TaskLinkRepository>();
        services.AddScoped<IPeopleRepository, PeopleRepository>();
        services.AddScoped<IShareRepository, ShareRepository>();
        services.AddScoped<IAttachmentRepository, AttachmentRepository>();
        services.AddScoped<IFileStorage, FileStorage>();
        services.AddScoped<INotificationRepository, NotificationRepository>();
        services.AddScoped<IAutomationRepository, AutomationRepository>();
        services.AddScoped<INotifier, Notifier>();
        services.AddScoped<AutomationRunner>();
        services.AddScoped<IChecklistService, ChecklistService>();
        services.AddScoped<ICommentService, CommentService>();
        services.AddScoped<ITaskLinkService, TaskLinkService>();
        services.AddScoped<IPeopleService, PeopleService>();
        services.AddScoped<ITaskBulkService, TaskBulkService>();
        services.AddScoped<IAttachmentService, AttachmentService>();
        services.AddScoped<INotificationService, NotificationService>();
        services.AddScoped<IAutomationService, AutomationService>();
        services.AddSingleton(sp => Webhooks.Policy(sp.GetRequiredService<IConfiguration>()));
        services.AddScoped<IWebhookDeliveryRepository, WebhookDeliveryRepository>();
        services.AddScoped<IWebhookService, WebhookService>();
        services.AddHostedService<WebhookSender>();
        services.AddScoped<IImportService, ImportService>();
        services.AddScoped<IStatsService, StatsService>();
        services.AddScoped<ICompanyService, CompanyService>();
        services.AddScoped<IApiTokenRepository, ApiTokenRepository>();
        services.AddScoped<ICalendarFeedRepository, CalendarFeedRepository>();
        services.AddScoped<IPushDeviceService, PushDeviceService>();
    }

    public async ValueTask DisposeAsync()
    {
        await App.StopAsync();
        await App.DisposeAsync();
    }
}
