/*
 * Opens the app's local SQLite database, a single database.db file under
 * SystemService.databasePath, and exposes a set for each entity table. OnConfiguring builds the
 * connection string from the static databaseFile, so any new AppDbContext() made without options
 * reaches that same file. BaileysRouter relies on this: it makes one context per bridge line and
 * disposes of it once the controller has replied.
 */
using Microsoft.EntityFrameworkCore;
using PelviVia.app.shared.entities;
using PelviVia.app.shared.services;

namespace PelviVia.app.shared.database;

/// <summary>
/// The local SQLite database, one file in SystemService.databasePath.
/// </summary>
public class AppDbContext : DbContext
{
    /// <summary>
    /// Computed once, when the type is first used; the test fixture empties databasePath at start,
    /// so each run begins on a new file.
    /// </summary>
    public static readonly string databaseFile = Path.Combine(SystemService.databasePath, "database.db");

    /// <summary>
    /// Each set is got from Set&lt;T&gt;() on every read rather than held in a field, so none needs
    /// an initializer.
    /// </summary>
    public DbSet<EntityContact> Contacts => Set<EntityContact>();
    public DbSet<EntityContactGroup> ContactGroups => Set<EntityContactGroup>();
    public DbSet<EntityCampaign> Campaigns => Set<EntityCampaign>();
    public DbSet<EntityCampaignMessage> CampaignMessages => Set<EntityCampaignMessage>();
    public DbSet<EntitySend> Sends => Set<EntitySend>();
    public DbSet<EntitySendMessage> SendMessages => Set<EntitySendMessage>();
    public DbSet<EntitySendContact> SendContacts => Set<EntitySendContact>();
    public DbSet<EntitySendHistory> SendHistories => Set<EntitySendHistory>();
    public DbSet<EntityGallery> Galleries => Set<EntityGallery>();
    public DbSet<EntityMessageType> MessageTypes => Set<EntityMessageType>();
    public DbSet<EntitySendState> SendStates => Set<EntitySendState>();
    public DbSet<EntitySendHistoryState> SendHistoryStates => Set<EntitySendHistoryState>();

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        optionsBuilder.UseSqlite($"Data Source={databaseFile}");
    }
}
