/*
 * Plugin entry point for math regions: it creates new MathRegion instances and builds their
 * context menu, and it declares no menu items, drag-and-drop types or clipboard support. The
 * context menu has submenus for decimal places and for exponential threshold, each offering values
 * 0 to 15, plus a fractions submenu with three display modes. Each menu handler casts the clicked
 * region to MathRegion, changes one setting and then asks for re-evaluation using the region's own
 * calculate type. Dependences stays null until IPlugin.Initialize has been called.
 */
using System;
using TalviMex.Manager;

namespace TalviMex.Control
{
    internal class MathImpl : IDisposable, IPlugin, IPluginCustomRegion
    {
        private AssemblyInfo[] dependences;

        MenuButton[] IPluginCustomRegion.MenuItems
        {
            get
            {
                return new MenuButton[0];
            }
        }

        DragAndDropFileType[] IPluginCustomRegion.DragAndDropFileTypes
        {
            get
            {
                return new DragAndDropFileType[0];
            }
        }

        bool IPluginCustomRegion.IsCurrentClipboardSupported
        {
            get
            {
                return false;
            }
        }

        RegionBase IPluginCustomRegion.CreateNew()
        {
            return new MathRegion();
        }

        MenuButton[] IPluginCustomRegion.GetContextMenuItems(MenuContext context)
        {
            // Only the first selected region sets the check marks, and it must be a MathRegion or
            // the casts below throw.
            RegionBase region = context.CurrentRegions[0];
            MenuButton buttonDecimalPlaces = new MenuButton(GlobalParams.StringsGUI[44]);
            MenuButton buttonExponential = new MenuButton(GlobalParams.StringsGUI[539]);
            MenuButton buttonFractions = new MenuButton(GlobalParams.StringsGUI[51]);

            // Runs 16 times, for 0 through 15, adding one item per value to each submenu; the item
            // text is the number itself, which the handlers parse back. Example: a region with
            // DecimalPlaces 4 shows 4 checked.
            for (int i = 0; i <= 15; i++)
            {
                MenuButton decimalPlaces = new MenuButton(i.ToString(), new ButtonAction(HandleDecimalPlaces));
                decimalPlaces.Checked = ((MathRegion)region).DecimalPlaces == i;
                buttonDecimalPlaces.AppendChild(decimalPlaces);

                MenuButton exponential = new MenuButton(i.ToString(), new ButtonAction(HandleExponentialThreshold));
                exponential.Checked = ((MathRegion)region).ExponentialThreshold == i;
                buttonExponential.AppendChild(exponential);
            }

            MenuButton buttonFractions1 = new MenuButton(GlobalParams.StringsGUI[52], delegate(MenuButtonArgs args)
            {
                ((MathRegion)args.CurrentRegion).fraction_type = FractionsType.Concat;
                ((MathRegion)args.CurrentRegion).RequestForEvaluation(((MathRegion)args.CurrentRegion).GetCalculateType(), null, true);
            });

            MenuButton buttonFractions2 = new MenuButton(GlobalParams.StringsGUI[53], delegate(MenuButtonArgs args)
            {
                ((MathRegion)args.CurrentRegion).fraction_type = FractionsType.Decimal;
                ((MathRegion)args.CurrentRegion).RequestForEvaluation(((MathRegion)args.CurrentRegion).GetCalculateType(), null, true);
            });

            MenuButton buttonFractions3 = new MenuButton(GlobalParams.StringsGUI[54], delegate(MenuButtonArgs args)
            {
                ((MathRegion)args.CurrentRegion).fraction_type = FractionsType.Fractional;
                ((MathRegion)args.CurrentRegion).RequestForEvaluation(((MathRegion)args.CurrentRegion).GetCalculateType(), null, true);
            });

            // The fraction check marks follow the global numeric fractions setting, not the
            // region's fraction_type.
            buttonFractions1.Checked = (GlobalParams.FractionsTypeNumeric == FractionsType.Concat);
            buttonFractions2.Checked = (GlobalParams.FractionsTypeNumeric == FractionsType.Decimal);
            buttonFractions3.Checked = (GlobalParams.FractionsTypeNumeric == FractionsType.Fractional);

            buttonFractions.AppendChild(buttonFractions1);
            buttonFractions.AppendChild(buttonFractions2);
            buttonFractions.AppendChild(buttonFractions3);
            MenuButton[] items = {
							 buttonDecimalPlaces, buttonExponential, buttonFractions
						 };
            return items;
        }

        AssemblyInfo[] IPlugin.Dependences
        {
            get
            {
                return this.dependences;
            }
        }

        /// <summary>
        /// Fills the single dependency entry that Dependences returns.
        /// </summary>
        void IPlugin.Initialize()
        {
            this.dependences = new AssemblyInfo[] {
						 new AssemblyInfo("TalviMex Studio", new Version(0, 90), new Guid("a37cba83-b69c-4c71-9992-55ff666763bd"))
					 };
        }

        void IDisposable.Dispose()
        {
        }

        /// <summary>
        /// Clicking item 7 sets DecimalPlaces to 7, read from the item text by Convert.ToInt32, and
        /// then re-evaluates the region so the new format appears.
        /// </summary>
        private void HandleDecimalPlaces(MenuButtonArgs args)
        {
            ((MathRegion)args.CurrentRegion).DecimalPlaces = Convert.ToInt32(args.MenuItemText);
            ((MathRegion)args.CurrentRegion).RequestForEvaluation(((MathRegion)args.CurrentRegion).GetCalculateType(), null, true);
        }

        private void HandleExponentialThreshold(MenuButtonArgs args)
        {
            ((MathRegion)args.CurrentRegion).ExponentialThreshold = Convert.ToInt32(args.MenuItemText);
            ((MathRegion)args.CurrentRegion).RequestForEvaluation(((MathRegion)args.CurrentRegion).GetCalculateType(), null, true);
        }
    }
}
