using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Media.Imaging;

namespace TouchDesigner.About
{
    /// <summary>
    /// Version information read from an assembly's attributes: title, product, copyright,
    /// description, company (as Owner) and the assembly version. A missing attribute leaves its
    /// property null; Image, Copy, Author, License, Years and Links are left for the caller.
    /// </summary>
    public class AssemblyVersionInformation : IVersionable
    {
        public AssemblyVersionInformation( Assembly assembly )
        {
            Title = assembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title;
            Product = assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product;
            Copyright = assembly.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright;
            Description = assembly.GetCustomAttribute<AssemblyDescriptionAttribute>()?.Description;
            Owner = assembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company;
            Version = assembly.GetName().Version?.ToString();
        }

        public BitmapImage Image { get; set; }
        public string Copy { get; set; }
        public string Product { get; set; }
        public string Title { get; set; }
        public string Copyright { get; set; }
        public string Version { get; set; }
        public string Description { get; set; }
        public string Author { get; set; }
        public string Owner { get; set; }
        public string License { get; set; }
        public int[] Years { get; set; }
        public bool ShowYearsAsRange { get; set; }
        public IList<Tuple<string, Uri>> Links { get; set; }
    }
}
