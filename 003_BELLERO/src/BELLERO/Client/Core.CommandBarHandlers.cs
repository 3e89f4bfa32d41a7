/*
 * Click handlers for Office command bar menu buttons, each tied to one button and acting on the
 * object or stock metadata stored under that button's position. Every handler turns its button
 * into a key with menuButtons.IndexOf and looks it up in the shared objectsById or
 * stockMetadataById dictionary. On a hit it calls into RibbonCommands, BackgroundSync or a form;
 * on a miss it logs an error built from a resource string and the button's Index. The closure
 * classes carry the button fields and, for some, a ButtonHandlers context whose
 * ClickContext.Target has its readOnlyMode changed. Their fields must be set before the handler
 * methods are attached to a button's Click event.
 */
using log4net;
using log4net.Appender;
using log4net.Core;
using NetOffice.OfficeApi;
using NetOffice.OfficeApi.Enums;
using Newtonsoft.Json;
using SheetExport;
using BELLERO.Client.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace BELLERO.Client
{
    public static partial class Core
    {
        private sealed partial class CommandBarHandlers
        {
            /// <summary>
            /// Pushes the object stored at FifthButton's menu position, ignoring the ctrl argument.
            /// When the click target is a View, it then marks the target read-only. PushObject's
            /// result is not checked, so the flag is set whatever code the push returns.
            /// </summary>
            internal void HandleFirstButtonClick(CommandBarButton ctrl, ref bool cancelDefault)
            {
                BELLEROObj obj;
                // The key is the button's position in menuButtons, so objectsById must hold the
                // object under the same index the button occupies.
                if (objectsById.TryGetValue(menuButtons.IndexOf(FifthButton), out obj))
                {
                    RibbonCommands.PushObject(obj, true);
                    if (HandlerContext.ClickContext.Target.type == ObjType.View)
                    {
                        HandlerContext.ClickContext.Target.readOnlyMode = true;
                    }
                }
                else
                {
                    Logger.Error(string.Concat(StringResources.GetResourceString(77599), FifthButton.Index));
                }
            }

            /// <summary>
            /// Same steps as HandleFirstButtonClick, but keyed by SixthButton's position in
            /// menuButtons.
            /// </summary>
            internal void HandleSecondButtonClick(CommandBarButton ctrl, ref bool cancelDefault)
            {
                BELLEROObj obj;
                if (objectsById.TryGetValue(menuButtons.IndexOf(SixthButton), out obj))
                {
                    RibbonCommands.PushObject(obj, true);
                    if (HandlerContext.ClickContext.Target.type == ObjType.View)
                    {
                        HandlerContext.ClickContext.Target.readOnlyMode = true;
                    }
                }
                else
                {
                    Logger.Error(string.Concat(StringResources.GetResourceString(77599), SixthButton.Index));
                }
            }
        }

        /// <summary>
        /// Holds two buttons whose clicks push an update for their stored object; each method works
        /// only from its own field, never from ctrl.
        /// </summary>
        private sealed class ProcessCommandClosure
        {
            public CommandBarButton firstButton;
            public CommandBarButton secondButton;

            internal void ProcessFirstButton(CommandBarButton ctrl, ref bool cancelDefault)
            {
                BELLEROObj obj;
                if (objectsById.TryGetValue(menuButtons.IndexOf(firstButton), out obj))
                {
                    // Both flags are passed as fixed values, and this path leaves readOnlyMode
                    // untouched, unlike the plain push handlers.
                    RibbonCommands.PushObjectUpdate(obj, true, false);
                    return;
                }
                Logger.Error(string.Concat(StringResources.GetResourceString(77775), firstButton.Index));
            }

            internal void ProcessSecondButton(CommandBarButton ctrl, ref bool cancelDefault)
            {
                BELLEROObj obj;
                if (objectsById.TryGetValue(menuButtons.IndexOf(secondButton), out obj))
                {
                    RibbonCommands.PushObjectUpdate(obj, true, false);
                    return;
                }
                Logger.Error(string.Concat(StringResources.GetResourceString(77775), secondButton.Index));
            }
        }

        /// <summary>
        /// Counterpart of the read-only handlers above: a push here lifts read-only mode on the
        /// context's target, but only when the push succeeds.
        /// </summary>
        private sealed class ReadOnlyDisableClosure
        {
            public CommandBarButton firstButton;
            public CommandBarButton secondButton;
            public ButtonHandlers context;

            internal void ClearReadOnlyFromFirst(CommandBarButton ctrl, ref bool cancelDefault)
            {
                BELLEROObj obj;
                if (objectsById.TryGetValue(menuButtons.IndexOf(firstButton), out obj))
                {
                    // Only a return of 0 clears readOnlyMode. Any other code leaves the target's
                    // mode as it was; for example, a push returning 1 keeps a View read-only.
                    if (RibbonCommands.PushObject(obj, true) == 0)
                    {
                        context.ClickContext.Target.readOnlyMode = false;
                    }
                }
                else
                {
                    Logger.Error(string.Concat(StringResources.GetResourceString(77599), firstButton.Index));
                }
            }

            internal void ClearReadOnlyFromSecond(CommandBarButton ctrl, ref bool cancelDefault)
            {
                BELLEROObj obj;
                if (objectsById.TryGetValue(menuButtons.IndexOf(secondButton), out obj))
                {
                    if (RibbonCommands.PushObject(obj, true) == 0)
                    {
                        context.ClickContext.Target.readOnlyMode = false;
                    }
                }
                else
                {
                    Logger.Error(string.Concat(StringResources.GetResourceString(77599), secondButton.Index));
                }
            }
        }

        /// <summary>
        /// Pairs two buttons with a co-edit lock on their stored object.
        /// </summary>
        private sealed class LockMenuContext
        {
            public CommandBarButton firstButton;
            public CommandBarButton secondButton;
            public ButtonHandlers context;

            internal void ValidateFirstButton(CommandBarButton ctrl, ref bool cancelDefault)
            {
                BELLEROObj obj;
                if (objectsById.TryGetValue(menuButtons.IndexOf(firstButton), out obj))
                {
                    RibbonCommands.LockCoedit(obj, true);
                    return;
                }
                // The logged Index comes from context.FirstButton, so context must be non-null for
                // the miss path to log without throwing.
                Logger.Error(string.Concat(StringResources.GetResourceString(77271), context.FirstButton.Index));
            }

            internal void ValidateSecondButton(CommandBarButton ctrl, ref bool cancelDefault)
            {
                BELLEROObj obj;
                if (objectsById.TryGetValue(menuButtons.IndexOf(secondButton), out obj))
                {
                    RibbonCommands.LockCoedit(obj, true);
                    return;
                }
                // As above, this miss path reads context.SecondButton, so context must be set as
                // well as secondButton.
                Logger.Error(string.Concat(StringResources.GetResourceString(77271), context.SecondButton.Index));
            }
        }

        /// <summary>
        /// Same lookup and logging as LockMenuContext, but asks RibbonCommands to resolve a co-edit
        /// conflict for the object.
        /// </summary>
        private sealed class CheckCommandClosure
        {
            public CommandBarButton firstButton;
            public CommandBarButton secondButton;
            public ButtonHandlers context;

            internal void CheckFirstButton(CommandBarButton ctrl, ref bool cancelDefault)
            {
                BELLEROObj obj;
                if (objectsById.TryGetValue(menuButtons.IndexOf(firstButton), out obj))
                {
                    RibbonCommands.ResolveCoeditConflict(obj, true);
                    return;
                }
                Logger.Error(string.Concat(StringResources.GetResourceString(77271), context.FirstButton.Index));
            }

            internal void CheckSecondButton(CommandBarButton ctrl, ref bool cancelDefault)
            {
                BELLEROObj obj;
                if (objectsById.TryGetValue(menuButtons.IndexOf(secondButton), out obj))
                {
                    RibbonCommands.ResolveCoeditConflict(obj, true);
                    return;
                }
                Logger.Error(string.Concat(StringResources.GetResourceString(77271), context.SecondButton.Index));
            }
        }

        /// <summary>
        /// Uses the separate stockMetadataById dictionary, keyed by the same menuButtons positions.
        /// A stock button's position must therefore hold metadata there rather than an object in
        /// objectsById.
        /// </summary>
        private sealed class StockMetadataClosure
        {
            public CommandBarButton stockButton;

            internal void HandleStockButtonClick(CommandBarButton ctrl, ref bool cancelDefault)
            {
                StockMetadata metadata;
                if (stockMetadataById.TryGetValue(menuButtons.IndexOf(stockButton), out metadata))
                {
                    BackgroundSync.ClearStockSheet(metadata);
                    return;
                }
                Logger.Error(string.Concat(StringResources.GetResourceString(77951), stockButton.Index));
            }
        }

        private sealed class ImportMenuContext
        {
            public CommandBarButton listButton;

            internal void HandleListButtonClick(CommandBarButton ctrl, ref bool cancelDefault)
            {
                BELLEROObj obj;
                if (objectsById.TryGetValue(menuButtons.IndexOf(listButton), out obj))
                {
                    // The stored object only decides whether the form is shown; the form is built
                    // without it. The progress bar is displayed before PopulateListForm so that it
                    // is visible while the form is filled.
                    ListForm form = new ListForm();
                    form.StartPosition = FormStartPosition.CenterParent;
                    ProgressBarHandler.DisplayProgressBar(Strings.PROGRESSBAR_WAIT, Strings.PROGRESSBAR_SHOW_LIST);
                    RibbonCommands.PopulateListForm(form);
                    return;
                }
                Logger.Error(string.Concat(StringResources.GetResourceString(78135), listButton.Index));
            }
        }

        private sealed class ConfigureFormClosure
        {
            public CommandBarButton configureButton;

            internal void HandleConfigureButtonClick(CommandBarButton ctrl, ref bool cancelDefault)
            {
                BELLEROObj obj;
                if (objectsById.TryGetValue(menuButtons.IndexOf(configureButton), out obj))
                {
                    // Shown modally, so the click handler does not return until the dialog closes;
                    // as with the list button, the found object is not passed to the form.
                    new ConfigureClientForm { StartPosition = FormStartPosition.CenterParent }.ShowDialog();
                    return;
                }
                Logger.Error(string.Concat(StringResources.GetResourceString(78135), configureButton.Index));
            }
        }

        /// <summary>
        /// Delegate taking a list of BELLEROObj.
        /// </summary>
        public delegate void SelectDelegateType(List<BELLEROObj> list);

        /// <summary>
        /// Delegate taking a single on/off flag.
        /// </summary>
        public delegate void SwitchDelegateType(bool is_on);

        /// <summary>
        /// Named cell error kinds with negative integer codes. ErrUnknown's -1 differs from every
        /// other member, so it cannot be confused with a named error.
        /// </summary>
        public enum CVErrEnum
        {
            ErrDiv0 = -2146826281,
            ErrNA = -2146826246,
            ErrName = -2146826259,
            ErrNull = -2146826288,
            ErrNum = -2146826252,
            ErrRef = -2146826265,
            ErrValue = -2146826273,
            ErrUnknown = -1,
        }
    }
}
