/*
 * Raises SelectionChanged when the active document's selection differs from the last one seen. The
 * check runs in the application's Idling event, and the new set of ids is stored in Selection
 * before handlers run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;

namespace SOLMEREN
{
    /// <summary>
    /// Сообщает об изменении выделения в активном документе (проверка при простое Revit)
    /// </summary>
    public class SelectionChangedWatcher
    {
        public event EventHandler SelectionChanged;
        public ICollection<ElementId> Selection { get; private set; } = new List<ElementId>();

        public SelectionChangedWatcher(UIControlledApplication application)
        {
            application.Idling += OnIdling;
        }

        private void OnIdling(object sender, IdlingEventArgs e)
        {
            UIApplication uiapp = sender as UIApplication;
            if (uiapp == null || uiapp.ActiveUIDocument == null)
            {
                return;
            }
            ICollection<ElementId> current = uiapp.ActiveUIDocument.Selection.GetElementIds();
            // SequenceEqual compares in order, so the same ids returned in a different order count
            // as a change. Starting from an empty list, an empty first selection raises nothing.
            if (current.SequenceEqual(Selection))
            {
                return;
            }
            Selection = current;
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
