/*
 * Holds what the title partial needs: the site name or image, the published pages, the IsSite flag
 * and Site value, the colour for each skin name, and the current skin's colour.
 */
using System.Collections.Generic;
using System.Drawing;
using LiteBlog.Common.Entities;
// ReSharper disable MemberCanBePrivate.Global
// ReSharper disable FieldCanBeMadeReadOnly.Global
// ReSharper disable ClassNeverInstantiated.Global

namespace MvcLiteBlog.Models
{
    public class TitleModel
    {
        public List<Page> Pages { get; set; }

        public Dictionary<string, Color> Skins { get; set; }

        public Color Skin { get; set; }

        public bool IsSite { get; set; }

        public string Site { get; set; }

        public string Title { get; set; }

        public bool UseImage { get; set; }

        public string ImageUrl { get; set; }
    }
}
