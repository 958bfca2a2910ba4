/*
 * Serves the home page, the Atom and RSS feeds, the statistics views and the title bar. Both feed
 * actions bump the feed counter and render the same FeedHelper feed in different formats. Index
 * loads every default post in full into route data and into JSON. Widget counts a hit before
 * showing the stats, while Statistics only shows them. Title fills a TitleModel from settings,
 * published pages, application-level values and skin colours.
 */
using LiteBlog.Common.Entities;
using LiteBlog.Components;
using LiteBlog.Components.Contracts;
using MvcLiteBlog.Filters;
using MvcLiteBlog.Helpers;
using MvcLiteBlog.Models;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ServiceModel.Syndication;
using System.Web.Mvc;
// ReSharper disable InvokeAsExtensionMethod

namespace MvcLiteBlog.Controllers
{
    /// <summary>
    /// Handles the home page, feeds and statistics
    /// </summary>
    public class HomeController : BaseController
    {
        /// <summary>
        /// Default ctor
        /// </summary>
        public HomeController(IBlogComp blogComp, IPostComp postComp, IPageComp pageComp, ISettingsComp settingsComp, IStatComp statComp)
        {
            _blogComponent = blogComp;
            _postComponent = postComp;
            _settingsComponent = settingsComp;
            _statComponent = statComp;
            _pageComponent = pageComp;
        }

        // Component
        ISettingsComp _settingsComponent;
        IPageComp _pageComponent;
        IBlogComp _blogComponent;
        IPostComp _postComponent;
        IStatComp _statComponent;

        /// <summary>
        /// Atom rss feed
        /// </summary>
        /// <returns></returns>
        public ActionResult Atom()
        {
            // The counter is bumped before the feed is built, so a request counts even if building
            // the feed fails.
            _statComponent.IncrementFeeds();

            SyndicationFeed feed = FeedHelper.GetFeed();
            return new FeedActionResult(feed, FeedType.ATOM);
        }

        /// <summary>
        /// Outputs an RSS document
        /// </summary>
        /// <returns></returns>
        public ActionResult Rss()
        {
            _statComponent.IncrementFeeds();

            SyndicationFeed feed = FeedHelper.GetFeed();
            return new FeedActionResult(feed, FeedType.RSS);
        }

        
        /// <summary>
        /// Rturns an error view
        /// </summary>
        /// <returns></returns>
        public ActionResult Error()
        {
            return View();
        }

        /// <summary>
        /// Displays the index page
        /// </summary>
        [CrawlerFilterForPosts, HttpGet]
        public ActionResult Index() {
            // Unlike the category page, no PostCount limit is applied here; every PostInfo
            // returned is loaded.
            List<PostInfo> posts = _blogComponent.GetDefaultPosts();

            var p = new List<Post>();
            foreach (PostInfo post in posts) {
                p.Add(_postComponent.Load(post.FileID));
            }

            RouteData.Values["posts"] = p;

            var jss = new System.Web.Script.Serialization.JavaScriptSerializer();
            ViewBag.Json = jss.Serialize(p);

            return View();
        }

        /// <summary>
        /// Returns the view for stats
        /// </summary>
        /// <returns></returns>
        public ActionResult Widget() {
            // The increment runs before Load, so the stats shown already include this hit.
            _statComponent.IncrementHits();
            Stat stats = _statComponent.Load();
            return PartialView(stats);
        }

        public ActionResult Statistics() {
            // Reads the stats without counting a hit.
            Stat stats = _statComponent.Load();
            return View(stats);
        }

        /// <summary>
        /// Returns the title control
        /// </summary>
        /// <returns></returns>
        public ActionResult Title() {
            var model = new TitleModel();
            
            Settings settings = _settingsComponent.Load();
            // Each setting is copied to both ViewBag and the model, so the view can use either.
            ViewBag.Title = model.Title = settings.Name;
            ViewBag.ImageUrl = model.ImageUrl = settings.ImageUrl;
            ViewBag.UseImage = model.UseImage = settings.UseImage;

            List<Page> pages = _pageComponent.GetPublished();
            model.Pages = pages;

            // Unboxing to bool throws if "IsSite" is missing or is not a bool; the string cast
            // just yields null when "Site" is missing.
            model.IsSite = (bool)HttpContext.Application["IsSite"];
            model.Site = (string)HttpContext.Application["Site"];

            model.Skins = new Dictionary<string, Color>();
            // Skins gets one entry for each name in the Skin enum, mapped to its colour.
            foreach (string skinName in Enum.GetNames(typeof(Skin))) {
                model.Skins[skinName] = SkinHelper.GetSkinColor(skinName);
            }
            
            // The current skin name is turned into its colour for the model's Skin.
            string skin = SkinHelper.GetSkin();
            model.Skin = SkinHelper.GetSkinColor(skin);

            return PartialView("TitleControl", model);
        }
    }
}
