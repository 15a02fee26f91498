using System;
using System.IO;
using System.Text;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.LogHelper;
using Application = Autodesk.Revit.ApplicationServices.Application;
using Autodesk.Revit.ApplicationServices;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtParameter
    {
        /// <summary>
        /// Creates a shared parameter and binds it to the categories: the definition goes into the
        /// group named after the product in the session's shared parameter file (a file of the
        /// product's own under %TEMP%/ObnoRex when the session has none), then it is bound to the
        /// instances (or, with isInstance false, the types) of those categories. False, with the
        /// reason in message, when it could not be made.
        /// </summary>
        public static bool CreateSharInfo(this Autodesk.Revit.ApplicationServices.Application app, Document document, string name, BuiltInCategory[] categories, ParameterType parameterType,
            BuiltInParameterGroup parameterGroup, SoftWareType softWareType, out StringBuilder message, bool isInstance)
        {
            message = new StringBuilder();
            try
            {
                if (string.IsNullOrEmpty(app.SharedParametersFilename) || !File.Exists(app.SharedParametersFilename))
                {
                    var folder = Path.Combine(Path.GetTempPath(), "ObnoRex", softWareType.Name);
                    Directory.CreateDirectory(folder);
                    app.SharedParametersFilename = Path.Combine(folder, "SharedParameters.txt");
                    if (!File.Exists(app.SharedParametersFilename)) File.WriteAllText(app.SharedParametersFilename, "");
                }
                var file = app.OpenSharedParameterFile();
                var group = file.Groups.get_Item(softWareType.Name) ?? file.Groups.Create(softWareType.Name);
                var definition = group.Definitions.get_Item(name) ?? group.Definitions.Create(new ExternalDefinitionCreationOptions(name, parameterType));

                var categorySet = new CategorySet();
                foreach (var category in categories) categorySet.Insert(Category.GetCategory(document, category));
                Binding binding = isInstance ? new InstanceBinding(categorySet) : new TypeBinding(categorySet);

                if (document.IsModifiable) return document.ParameterBindings.Insert(definition, binding, parameterGroup);
                using (var transaction = new Transaction(document, "创建共享参数"))
                {
                    transaction.Start();
                    var done = document.ParameterBindings.Insert(definition, binding, parameterGroup);
                    transaction.Commit();
                    return done;
                }
            }
            catch (Exception e)
            {
                message.AddLine(e.ExceptionMessage("创建共享参数" + name + "失败"));
                return false;
            }
        }
        /// <summary>
        /// Binds a shared instance parameter to categories (in a transaction of its own when none is
        /// open): its definition is taken from, or added to, the group named after the product in the
        /// session's shared parameter file (a file of the product's own in the temp folder when the session has none; see the form with isInstance).
        /// False, with the reason in message, when it cannot be bound.
        /// </summary>
        public static bool CreateSharInfo(Application application, Document document, string name, BuiltInCategory[] categories,
            ParameterType parameterType, BuiltInParameterGroup parameterGroup, SoftWareType softWareType, out StringBuilder message) =>
            CreateSharInfo(application, document, name, categories, parameterType, parameterGroup, softWareType, out message, true);
    }
}

