// Stand-in for the third-party ribbon helper VCRevitRibbonUtil (not served by any registry), written from the
// add-in's calls only (Class1.cs): it puts real buttons on the Revit stand-in's ribbon, each running the command
// class typeof(T).FullName from the add-in's assembly.
using System;
using System.Drawing;
using Autodesk.Revit.UI;

namespace VCRevitRibbonUtil
{
    public class Ribbon
    {
        readonly UIControlledApplication app;
        Ribbon(UIControlledApplication a) { app = a; }
        public static Ribbon GetApplicationRibbon(UIControlledApplication application) => new Ribbon(application);
        public Tab Tab(string name)
        {
            if (!app.Tabs.Contains(name)) app.CreateRibbonTab(name);
            return new Tab(app, name);
        }
    }

    public class Tab
    {
        readonly UIControlledApplication app; readonly string name;
        internal Tab(UIControlledApplication a, string n) { app = a; name = n; }
        public Panel Panel(string title) => new Panel(app.CreateRibbonPanel(name, title));
    }

    public abstract class VCRibbonItem<TSelf> where TSelf : VCRibbonItem<TSelf>
    {
        internal RibbonItem Item;
        public bool IsVisible { get; set; } = true;
        public TSelf SetLargeImage(Bitmap image) { Item.LargeImage = image; return (TSelf)this; }
        public TSelf SetSmallImage(Bitmap image) { Item.Image = image; return (TSelf)this; }
        internal static PushButtonData Data<T>(string name, string text) where T : IExternalCommand =>
            new PushButtonData(name, text, typeof(T).Assembly.Location, typeof(T).FullName);
    }

    public class Button : VCRibbonItem<Button> { }

    public class PulldownButton : VCRibbonItem<PulldownButton>
    {
        public PulldownButton CreateButton<T>(string name, string text, Action<Button> action = null) where T : IExternalCommand
        {
            var b = new Button { Item = ((Autodesk.Revit.UI.PulldownButton)Item).AddPushButton(Data<T>(name, text)) };
            action?.Invoke(b);
            return this;
        }
    }

    public class Panel
    {
        readonly RibbonPanel panel;
        internal Panel(RibbonPanel p) { panel = p; }
        public Panel CreatePullDownButton(string id, string text, Action<PulldownButton> action)
        {
            var p = new PulldownButton { Item = panel.AddItem(new PulldownButtonData(id, text)) };
            action?.Invoke(p);
            return this;
        }
        public Panel CreateButton<T>(string id, string text, Action<Button> action = null) where T : IExternalCommand
        {
            var b = new Button { Item = panel.AddItem(Button.Data<T>(id, text)) };
            action?.Invoke(b);
            return this;
        }
    }
}
