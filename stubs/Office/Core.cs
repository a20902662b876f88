/*
 * Stands in for the ribbon part of Office's office.dll (namespace Microsoft.Office.Core): the
 * three interfaces the add-in uses, with only the members it uses, and RibbonHost, which plays
 * Office's side of a ribbon. Office reads the customUI XML an add-in returns and calls the
 * callbacks named in it by name through IDispatch; RibbonHost does the same by reflection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Xml.Linq;

namespace Microsoft.Office.Core
{
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface IRibbonUI
    {
    }

    public interface IRibbonControl
    {
        string Id { get; }
    }

    /// <summary>
    /// Office's side of an add-in's ribbon: loading the XML calls its onLoad callback; the buttons'
    /// getImage and onAction callbacks are called when an image is needed or a button is pressed.
    /// </summary>
    public sealed class RibbonHost : IRibbonUI
    {
        readonly IRibbonExtensibility addIn;
        readonly List<XElement> buttons;

        public RibbonHost(IRibbonExtensibility addIn, string ribbonId = "Microsoft.Word.Document")
        {
            this.addIn = addIn;
            XElement ui = XElement.Parse(addIn.GetCustomUI(ribbonId));
            buttons = ui.Descendants(ui.Name.Namespace + "button").ToList();
            string onLoad = (string)ui.Attribute("onLoad");
            if (onLoad != null)
            {
                Call(onLoad, this);
            }
        }

        public IEnumerable<string> ButtonIds => buttons.Select(b => (string)b.Attribute("id"));

        public object GetImage(string buttonId) => Call(Callback(buttonId, "getImage"), new Control(buttonId));

        public void Press(string buttonId) => Call(Callback(buttonId, "onAction"), new Control(buttonId));

        string Callback(string buttonId, string attribute) =>
            (string)buttons.Single(b => (string)b.Attribute("id") == buttonId).Attribute(attribute);

        object Call(string method, object argument)
        {
            try
            {
                return addIn.GetType().GetMethod(method).Invoke(addIn, new[] { argument });
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        sealed class Control : IRibbonControl
        {
            public Control(string id) { Id = id; }
            public string Id { get; }
        }
    }
}
