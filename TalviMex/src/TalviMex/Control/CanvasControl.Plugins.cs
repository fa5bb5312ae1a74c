using System.Collections.Generic;
using System.Drawing;
using System.IO;
using TalviMex.Manager;

namespace TalviMex.Control
{
    /// <summary>
    /// The members that the region plugins (001, 010) and the worksheet file plugin (008) call on
    /// the canvas under its later name Worksheet.
    /// </summary>
    public sealed partial class CanvasControl
    {
        private static PluginInfo mathPlugin;
        private PageModel pageModel;

        /// <summary>
        /// The plugins that supply regions: the worksheet's own math regions (MathImpl) first, then
        /// every loaded plugin (GlobalParams.Plugins) that implements IPluginCustomRegion.
        /// </summary>
        public static List<PluginInfo> CustomRegionPlugins
        {
            get
            {
                if (mathPlugin == null)
                {
                    IPlugin plugin = new MathImpl();
                    plugin.Initialize();
                    mathPlugin = new PluginInfo(plugin, GlobalParams.Info, typeof(CanvasControl).Assembly.Location);
                }
                List<PluginInfo> plugins = new List<PluginInfo>();
                plugins.Add(mathPlugin);
                foreach (PluginInfo info in GlobalParams.Plugins)
                    if (info.Plugin is IPluginCustomRegion)
                        plugins.Add(info);
                return plugins;
            }
        }

        /// <summary>
        /// The lower-case file name (without extension) of the assembly of a plugin, or, for a
        /// region, of the plugin whose new regions are of the region's type. Files name a region's
        /// element with it.
        /// </summary>
        public static string AssemblyFileName(object value)
        {
            if (value is CommonControl)
            {
                foreach (PluginInfo info in CustomRegionPlugins)
                {
                    CommonControl region = ((IPluginCustomRegion)info.Plugin).CreateNew();
                    if (region != null && region.GetType() == value.GetType())
                    {
                        value = info.Plugin;
                        break;
                    }
                }
            }
            return Path.GetFileNameWithoutExtension(value.GetType().Assembly.Location).ToLower();
        }

        /// <summary>
        /// True when a region before index defines the term (the name left of a ":=").
        /// </summary>
        public static bool IsDefinedByUser(RegionsEnumerator enumerator, Term term, int index)
        {
            for (int i = 0; i < index && i < enumerator.regions.Count; i++)
            {
                Term[] terms = null;
                if (enumerator.regions[i] is MathControl)
                    terms = ((MathControl)enumerator.regions[i]).Terms;
                else if (enumerator.regions[i] is RegionEvaluable)
                    terms = ((RegionEvaluable)enumerator.regions[i]).Terms;
                if (terms == null || terms.Length < 3 || terms[terms.Length - 1] != new Term(":=", TermType.Operator, 2))
                    continue;
                // In RPN the defined name (or the function's name after its arguments) ends the left operand.
                Term[] left = Expression.Split(terms, terms.Length - 1)[0];
                if (left.Length > 0 && left[left.Length - 1].Text == term.Text)
                    return true;
            }
            return false;
        }

        /// <summary>The page of the worksheet (size, margins, whether pages are shown).</summary>
        public PageModel PageModel
        {
            get
            {
                if (pageModel == null)
                    pageModel = new PageModel(GlobalParams.PageModel);
                return pageModel;
            }
            set { pageModel = value; }
        }

        /// <summary>
        /// Places a region made by a plugin (menu, drag and drop, paste, or a file read by a plugin)
        /// on the worksheet at location, fitted to the worksheet (InitLayout).
        /// </summary>
        public int AddPluginRegion(CommonControl region, Point location, bool makeCurrent, bool addToHistory)
        {
            region.Parent = this;
            region.InitLayout();
            int index = ElementCreater(region, location, true, true, makeCurrent, addToHistory);
            region.Invalidate();
            return index;
        }

        /// <summary>Places a region made by a plugin at the insertion point and makes it current.</summary>
        public int AddPluginRegion(CommonControl region)
        {
            return AddPluginRegion(region, MousePlace, true, true);
        }
    }
}
