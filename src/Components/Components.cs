/*
 * Components for configuration, settings, categories, comments, pages and statistics. Categories,
 * comments and pages build on ListComp, which reads a whole XML file and writes it back on each
 * change. Configuration is read from AppSettings on every property access. StatComp instead keeps
 * one Stat in a static field and saves it after each change.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using LiteBlog.Common.Entities;
using LiteBlog.Components.Contracts;
using LiteBlog.Components.Enums;

namespace LiteBlog.Components
{
    /// <summary>
    /// Application settings from the config file
    /// </summary>
    public class ConfigComp : IConfigComp
    {
        /// <summary>
        /// 24-hour clock, down to the minute.
        /// </summary>
        public const string DateFormat = "yyyy-MM-dd HH:mm";

        /// <summary>
        /// Returns a fresh instance each time; nothing is cached, so config changes show on the
        /// next read.
        /// </summary>
        public static ConfigComp Load()
        {
            return new ConfigComp();
        }

        public int PostCount
        {
            // A missing key gives 5; a value that is not a number makes int.Parse throw.
            get { return int.Parse(ConfigurationManager.AppSettings["PostCount"] ?? "5"); }
        }

        /// <summary>
        /// The data folder; "~/App_Data" is taken below the application's base folder
        /// </summary>
        public string DataPath
        {
            get
            {
                string path = ConfigurationManager.AppSettings["DataPath"] ?? "~/App_Data";
                // TrimStart drops every leading '~' and '/', so "~/App_Data" becomes "App_Data"
                // below the base folder; a drive-rooted path such as C:\Data keeps its root, and
                // Path.Combine then returns it unchanged.
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path.TrimStart('~', '/'));
            }
        }
    }

    public class SettingsComp : ISettingsComp
    {
        public Settings Load()
        {
            // Null when Settings.xml is missing.
            return XmlStore.Load<Settings>("Settings");
        }
    }

    public class CategoryComp : ListComp<Category>, ICategoryComp
    {
        public CategoryComp() : base("Categories", c => c.CatID) { }

        public override List<Category> Get()
        {
            // OrderBy is stable, so categories with equal Order keep their file order.
            return base.Get().OrderBy(c => c.Order).ToList();
        }

        /// <summary>
        /// A new category gets an id from its name when it has none, and comes last
        /// </summary>
        public override MethodResult Create(Category model)
        {
            // A name such as "My Books!" gives the id "my-books"; if that id exists, base.Create
            // returns DuplicateId.
            if (string.IsNullOrEmpty(model.CatID))
                model.CatID = XmlStore.Slug(model.Name);
            // DefaultIfEmpty makes the first category get 1; with orders 1 and 3 stored, the new
            // one gets 4.
            model.Order = Read().Select(c => c.Order).DefaultIfEmpty().Max() + 1;
            return base.Create(model);
        }

        public override MethodResult Update(string id, Category model)
        {
            // The id from the call wins over the model's, so an update cannot change the key; the
            // whole stored item, Order included, is replaced.
            model.CatID = id;
            return base.Update(id, model);
        }
    }

    public class CommentComp : ListComp<Comment>, ICommentComp
    {
        public CommentComp() : base("Comments", c => c.ID) { }

        /// <summary>
        /// All comments, newest first, with FormattedTime in ConfigComp.DateFormat
        /// </summary>
        public override List<Comment> Get()
        {
            List<Comment> comments = base.Get().OrderByDescending(c => c.Time).ToList();
            // Formatted on every read; the stored value is not relied on.
            comments.ForEach(c => c.FormattedTime = c.Time.ToString(ConfigComp.DateFormat));
            return comments;
        }

        public List<Comment> GetApproved()
        {
            return Get().FindAll(c => c.IsApproved);
        }

        /// <summary>
        /// The author's comments are approved at once, others wait for moderation
        /// </summary>
        public override MethodResult Create(Comment model)
        {
            // A fresh GUID, so the model's ID is ignored and the duplicate check in base.Create
            // never matches.
            model.ID = Guid.NewGuid().ToString("N");
            model.IsApproved = model.IsAuthor;
            model.FormattedTime = model.Time.ToString(ConfigComp.DateFormat);
            base.Create(model);
            // Callers see Pending for comments that need approval, though the comment is stored
            // either way.
            return model.IsApproved ? MethodResult.CreateSucceeded : MethodResult.Pending;
        }

        /// <summary>
        /// Changes the name, text and time; the rest stays
        /// </summary>
        public override MethodResult Update(string id, Comment model)
        {
            // Works on the stored comment, so FileID, Ip, IsAuthor and IsApproved keep their
            // stored values.
            Comment comment = Get(id);
            if (comment == null)
                return MethodResult.NotFound;
            comment.Name = model.Name;
            comment.Text = model.Text;
            comment.Time = model.Time;
            return base.Update(id, comment);
        }

        public void Approve(string id)
        {
            SetApproved(id, true);
        }

        public void Reject(string id)
        {
            SetApproved(id, false);
        }

        private void SetApproved(string id, bool approved)
        {
            List<Comment> comments = Read();
            // Matches the id exactly, case included; with no match the file is written back
            // unchanged.
            comments.FindAll(c => c.ID == id).ForEach(c => c.IsApproved = approved);
            Write(comments);
        }
    }

    public class PageComp : ListComp<Page>, IPageComp
    {
        public PageComp() : base("Pages", p => p.PageID) { }

        public List<Page> GetPublished()
        {
            return Get().FindAll(p => p.IsPublished);
        }
    }

    /// <summary>
    /// Hit, feed and post counts. One Stat lives in memory and is written on each change.
    /// </summary>
    public class StatComp : IStatComp
    {
        /// <summary>
        /// Static, so all StatComp instances share one Stat, loaded from Stat.xml on first use.
        /// </summary>
        private static Stat _stat;

        public Stat Load()
        {
            // The type lock makes concurrent first calls load only one instance.
            lock (typeof(StatComp))
                return _stat ?? (_stat = XmlStore.Load<Stat>("Stat") ?? new Stat());
        }

        public void IncrementHits()
        {
            Change(s => s.Hits++);
        }

        public void IncrementFeeds()
        {
            Change(s => s.Feeds++);
        }

        public void IncrementPosts(string id)
        {
            Change(s =>
            {
                PageVisit visit = s.PageVisits.Find(v => v.FileID == id);
                if (visit == null)
                    s.PageVisits.Add(visit = new PageVisit { FileID = id, Title = new BlogComp().Get(id).Title });
                visit.Count++;
                // Re-sorting after each count keeps the most visited first; counts 4 and 4 become
                // 5 and 4 when the second is visited, and it moves to the front.
                s.PageVisits = s.PageVisits.OrderByDescending(v => v.Count).ToList();
            });
        }

        private void Change(Action<Stat> change)
        {
            Stat stat = Load();
            // Load returns the shared instance, so locking it serializes changes and saves; the
            // save inside the lock writes each change as made.
            lock (stat)
            {
                change(stat);
                XmlStore.Save("Stat", stat);
            }
        }
    }
}
