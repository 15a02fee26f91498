// Stand-in for the Revit API (Autodesk.Revit.UI): TaskDialog, which writes each dialog to standard output; the host queues the answers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.UI
{
    public class TaskDialog : IDisposable
    {
        private readonly List<(TaskDialogCommandLinkId id, string text)> links = new List<(TaskDialogCommandLinkId, string)>();

        /// <summary>The host's answers to the dialogs to come; with none queued the default button is taken.</summary>
        public static Queue<TaskDialogResult> Answers { get; } = new Queue<TaskDialogResult>();

        /// <summary>Every dialog shown, as "title: text", for the host to read.</summary>
        public static List<string> Shown { get; } = new List<string>();

        public TaskDialog(string title) { Title = title; }

        public string Title { get; set; }
        public string MainInstruction { get; set; }
        public string MainContent { get; set; }
        public TaskDialogCommonButtons CommonButtons { get; set; } = TaskDialogCommonButtons.Close;
        public TaskDialogResult DefaultButton { get; set; } = TaskDialogResult.None;

        public void AddCommandLink(TaskDialogCommandLinkId id, string mainContent) => links.Add((id, mainContent));

        public TaskDialogResult Show()
        {
            var text = string.Join("\n", new[] { MainInstruction, MainContent }.Concat(links.Select(l => "[" + l.id + "] " + l.text)).Where(s => !string.IsNullOrEmpty(s)));
            Write(Title, text);
            if (Answers.Count > 0) return Answers.Dequeue();
            if (DefaultButton != TaskDialogResult.None) return DefaultButton;
            return links.Count > 0 ? (TaskDialogResult)links[0].id : TaskDialogResult.Close;
        }

        public static TaskDialogResult Show(string title, string mainInstruction) => new TaskDialog(title) { MainInstruction = mainInstruction }.Show();

        private static void Write(string title, string text)
        {
            Shown.Add(title + ": " + text);
            Console.WriteLine("[TaskDialog] " + title + ": " + text);
        }

        public void Dispose() { }
    }
}
