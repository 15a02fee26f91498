// Stand-in for the Revit API (Autodesk.Revit.DB): ViewSheet, plain, for running the add-in outside Revit.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Structure;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>A sheet: a view that holds a title block and viewports, with a number and a name.</summary>
    public class ViewSheet : View
    {
        private string sheetNumber = "";

        protected internal ViewSheet() { ViewType = ViewType.DrawingSheet; CategoryValue = BuiltInCategory.OST_Sheets; }

        public string SheetNumber { get => sheetNumber; set { Touch(); sheetNumber = value; } }

        /// <summary>A sheet with an instance of the title block at its origin (none for an invalid id).</summary>
        public static ViewSheet Create(Document document, ElementId titleBlockTypeId)
        {
            var sheet = document.AddElement(new ViewSheet());
            var number = 1;
            while (document.Elements.OfType<ViewSheet>().Any(s => s.SheetNumber == number.ToString())) number++;
            sheet.sheetNumber = number.ToString();
            sheet.Name = "未命名";
            ParameterElement.Bind(sheet);
            if (document.GetElement(titleBlockTypeId) is FamilySymbol symbol)
            {
                if (!symbol.IsActive) symbol.Activate();
                var block = document.Create.NewFamilyInstance(XYZ.Zero, symbol, StructuralType.NonStructural);
                block.OwnerViewId = sheet.Id;
            }
            return sheet;
        }

        internal override bool Shows(Element e) => e.OwnerViewId == Id;

        /// <summary>Deleting a sheet deletes what it owns: its title block and viewports.</summary>
        internal override IEnumerable<Element> OnDeleting() => Document.Elements.Where(e => e.OwnerViewId == Id).ToList();

        protected internal override void AddBuiltInParameters(List<Parameter> list)
        {
            base.AddBuiltInParameters(list);
            list.Add(new Parameter(this, BuiltInParameter.SHEET_NUMBER, "图纸编号", StorageType.String, () => sheetNumber, v => sheetNumber = (string)v));
            list.Add(new Parameter(this, BuiltInParameter.SHEET_NAME, "图纸名称", StorageType.String, () => Name, v => Name = (string)v));
        }

        protected internal override void Read(JObject o) { base.Read(o); sheetNumber = (string)o["sheetNumber"] ?? ""; }

        protected internal override void Write(JObject o) { base.Write(o); o["sheetNumber"] = sheetNumber; }
    }
}
