/*
 * Maps the application's tables to entity classes for EF Core, with the options supplied by the
 * caller. Keys come by convention from each class's Id or class-name-plus-Id property. Two classes
 * differ: announcement marks its key with [Key], and USysHomeControl gets a two-part key of Code
 * and LocaleCode in OnModelCreating. The cms classes name their tables with [Table] and map single
 * columns with [Column]. MeetingData.sendMeetingNotify queries the users set to check each
 * recipient id.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace Brasator.FenraNia.Data
{
    /// <summary>
    /// The one EF Core context over the application's database. Each DbSet is named as its table, or its entity
    /// names the table.
    /// </summary>
    public class HRMDbContext : DbContext
    {
        public HRMDbContext(DbContextOptions<HRMDbContext> options) : base(options)
        {
        }

        public DbSet<announcement> announcements { get; set; }
        public DbSet<uxdepartmentrole> uxdepartmentroles { get; set; }
        public DbSet<uxregister> uxregisters { get; set; }
        public DbSet<cmsPost> cmsPosts { get; set; }
        public DbSet<cmsAttachment> cmsAttachments { get; set; }
        public DbSet<cmsComment> cmsComments { get; set; }
        public DbSet<cmsReply> cmsReplies { get; set; }
        public DbSet<cmsViewRecord> cmsViewRecords { get; set; }
        public DbSet<user> users { get; set; }
        public DbSet<department> departments { get; set; }
        public DbSet<USysHomeControl> sysHomeControls { get; set; }

        /// <summary>
        /// ValueGeneratedNever makes EF expect no generated key, so an announcement must have its
        /// AnnouncementId set before it is added. The conversion turns text such as "42" into the
        /// number 42 on save and back on load, so an id that is not a number fails to convert.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // The pages compare the id as text; the table numbers it.
            modelBuilder.Entity<announcement>().Property(x => x.AnnouncementId).HasConversion<long>().ValueGeneratedNever();
            // USysHomeControl has no single id property, so each row is one Code in one
            // LocaleCode, and Find and updates need both parts.
            modelBuilder.Entity<USysHomeControl>().HasKey(x => new { x.Code, x.LocaleCode });
        }
    }

    /// <summary>An announcement to one user ("U") or department ("D"); Readers lists the ids of the users who read it.</summary>
    public class announcement
    {
        [System.ComponentModel.DataAnnotations.Key]
        public string AnnouncementId { get; set; }
        public string ToId { get; set; }
        public string ToTypeCode { get; set; }
        public bool Important { get; set; }
        public string Subject { get; set; }
        public DateTime BeginDate { get; set; }
        public DateTime EndDate { get; set; }
        public string Richtext { get; set; }
        public string Content { get; set; }
        public string DepartmentId { get; set; }
        public string Readers { get; set; }
        public string Attachment { get; set; }
        public string PublisherId { get; set; }
        public DateTime CreateTime { get; set; }
        public long Views { get; set; }
    }

    public class uxdepartmentrole
    {
        /// <summary>
        /// This is the key by the Id convention; UserId is text here while RoleId is a number.
        /// </summary>
        public long Id { get; set; }
        public string UserId { get; set; }
        public int RoleId { get; set; }
    }

    public class uxregister
    {
        public long Id { get; set; }
        public string UserId { get; set; }
        public string DepartmentId { get; set; }
        public int EmployeeRoleId { get; set; }
        public string EmployeeTypeCode { get; set; }
    }

    public class user
    {
        /// <summary>
        /// This is the key by convention, held as text; the other entities refer to users through
        /// string UserId columns of the same form.
        /// </summary>
        public string UserId { get; set; }
        public string Name { get; set; }
    }

    public class department
    {
        public string DepartmentId { get; set; }
        public string Name { get; set; }
    }

    /// <summary>A CMS post of any folder; CmsChannelId tells the folders apart (events: 1).</summary>
    [Table("cmsPost")]
    public class cmsPost
    {
        public long CmsPostId { get; set; }
        public int CmsChannelId { get; set; }
        public int CategoryId { get; set; }
        public string DepartmentId { get; set; }
        public string PostToId { get; set; }
        public string PostToType { get; set; }
        public string Subject { get; set; }
        public string Content { get; set; }
        public string ContentFormat { get; set; }
        /// <summary>
        /// The property is Published but the column is isPublished, so raw SQL must use the column
        /// name.
        /// </summary>
        [Column("isPublished")]
        public bool Published { get; set; }
        public bool AllowComment { get; set; }
        /// <summary>
        /// These are nullable, so a post saved without them keeps NULL in the row rather than a
        /// default.
        /// </summary>
        public DateTime? CreateTime { get; set; }
        public string CreateDepartmentId { get; set; }
        public string CreateUserId { get; set; }
        public string CreateUserRoleId { get; set; }
        public bool? IsNewest { get; set; }
        public Guid? CmsGuid { get; set; }
        public long? ViewCount { get; set; }
    }

    /// <summary>The files of a post: their names, comma-separated, in the post's folder.</summary>
    [Table("cmsAttachment")]
    public class cmsAttachment
    {
        public long CmsAttachmentId { get; set; }
        public long CmsPostId { get; set; }
        public string Attachments { get; set; }
        public long Totalsize { get; set; }
        public string CreateUserId { get; set; }
        public string CreateDepartmentId { get; set; }
    }

    [Table("cmsComment")]
    public class cmsComment
    {
        public long CmsCommentId { get; set; }
        public long CmsPostId { get; set; }
        public string UserId { get; set; }
        public string DepartmentId { get; set; }
        public string RoleId { get; set; }
        public string ReplyContent { get; set; }
        public string ContentFormat { get; set; }
        public DateTime? ReplyTime { get; set; }
        public string AnswerUserId { get; set; }
        public DateTime? AnswerTime { get; set; }
    }

    [Table("cmsReply")]
    public class cmsReply
    {
        public long CmsReplyId { get; set; }
        /// <summary>
        /// Maps only its key and the CmsCommentId of the comment it belongs to.
        /// </summary>
        public long CmsCommentId { get; set; }
    }

    [Table("cmsViewRecord")]
    public class cmsViewRecord
    {
        public long CmsViewRecordId { get; set; }
        public long CmsPostId { get; set; }
        public string UserId { get; set; }
        public string DepartmentId { get; set; }
        /// <summary>
        /// Each view is its own row tied to a post and a user; ViewTime may be null.
        /// </summary>
        public DateTime? ViewTime { get; set; }
    }

    /// <summary>A home page category in one locale; TypeCodeSelected and LocaleCodeSelected name the row that a request means.</summary>
    [Table("sysHomeControls")]
    public class USysHomeControl : ICloneable
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string LocaleCode { get; set; }
        public string LocaleName { get; set; }
        /// <summary>
        /// StatusId and TypeId are nullable ints, and StatusName and LocaleName are stored beside
        /// them in the same row.
        /// </summary>
        public int? StatusId { get; set; }
        public string StatusName { get; set; }
        public int? TypeId { get; set; }
        /// <summary>
        /// Not mapped: these are set per request and are never written to or read from
        /// sysHomeControls.
        /// </summary>
        [NotMapped]
        public string TypeCodeSelected { get; set; }
        [NotMapped]
        public string LocaleCodeSelected { get; set; }

        /// <summary>
        /// MemberwiseClone copies every property, and they are all strings and ints, so changing
        /// the copy's values never changes the original's.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
