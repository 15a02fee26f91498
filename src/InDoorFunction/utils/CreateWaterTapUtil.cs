/*
 * Places washing-machine faucet fixtures for a list of existing family instances. The instances
 * are grouped by the room each one sits in, and CreateInstanceCom.CreateInstancesByPoint is called
 * once per room. All the work runs inside one transaction group, which is merged into a single
 * undo step. Created elements are gathered into els, and failure text into the two message
 * builders.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.ResidentialWaterMonomer.FormUtil.entity;
using ObnoRex.ResidentialWaterMonomer.InDoorFunction.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObnoRex.ResidentialWaterMonomer.InDoorFunction.utils
{
   public static class CreateWaterTapUtil
   {
      public static void CreateWaterDrangesInstances(Document Doc, List<FamilyInstance> familyInstances,
         out StringBuilder cathMessage, out StringBuilder userMessage, out List<Elemente> els)
      {
         // All three outputs are assigned before the try, so callers get non-null values even on
         // an early return or an exception.
         els = new List<Elemente>();
         cathMessage = new StringBuilder();
         userMessage = new StringBuilder();
         try
         {
            using (TransactionGroup tg = new TransactionGroup(Doc, "创建"))
            {
               tg.Start();
               // The symbol is looked up by plumbing-fixture category and the faucet family name.
               // If none is found, a hint goes to userMessage and nothing is created.
               FamilySymbol familySymbol = WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_PlumbingFixtures, "洗衣机水龙头");
               if (familySymbol == null)
               {
                  JtString.AddLine(userMessage, "请查看,项目中是否包含洗衣机水龙头的族");
                  return;
               }
               //激活族
               if (!familySymbol.IsActive)
               {
                  using (Transaction ac = new Transaction(Doc, "激活族"))
                  {
                     ac.Start();
                     familySymbol.Activate();
                     ac.Commit();
                  }
               }
               // Instances whose Room is null all fall into one group, keyed by the invalid
               // element id.
               Dictionary<ElementId, List<FamilyInstance>> keyValues = new Dictionary<ElementId, List<FamilyInstance>>();
               // For example, i1 and i2 in room A and i3 with no room give two groups: A → [i1,
               // i2] and InvalidElementId → [i3].
               foreach (FamilyInstance familyInstance in familyInstances)
               {
                  ElementId room = familyInstance.Room?.Id ?? ElementId.InvalidElementId;
                  FamilyInstance fi = familyInstance;
                  if (!keyValues.Keys.Contains(room))
                  {
                     keyValues.Add(room, new List<FamilyInstance> { fi });
                  }
                  else
                  {
                     keyValues[room].Add(fi);
                  }
               }
               foreach (KeyValuePair<ElementId, List<FamilyInstance>> keyValue in keyValues)
               {
                  bool flag = new CreateInstanceCom().CreateInstancesByPoint(Doc,keyValue.Value,  familySymbol, out StringBuilder cathMsg, out StringBuilder useMsg,out List<Elemente> els1);
                  // Elements from a group are kept even when that group reports failure.
                  if (els1 != null&& els1.Count>0)
                  {
                     foreach (var item in els1)
                     {
                        els.Add(item);
                     }
                  }
                  // Messages are appended only for groups that report failure.
                  if (!flag)
                  {
                     JtString.AddLine(cathMessage, cathMsg);
                     JtString.AddLine(userMessage, useMsg);
                  }
               }
               // Assimilate merges the activation and all per-room transactions into one undo
               // entry.
               tg.Assimilate();
            }
         }
         catch (Exception ex)
         {
            // An exception stops the remaining groups. els keeps the elements added before the
            // failure, and the exception text goes to cathMessage.
            JtString.AddLine(cathMessage, JtException.ExceptionMessage(ex));
         }
      }
   }
}
