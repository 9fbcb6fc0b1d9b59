using System;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using Shell;

namespace Obvilin.Console.Windows.Controls
{
    /// <summary>
    /// How the console shows one node: its nickname, its label (the notes box) and its colour, as
    /// App's node profiles keep them. Save hands the three on as profile updates; Undo goes back
    /// to what was last saved.
    /// </summary>
    public sealed class NodeIdentitySettingsViewModel : ReactiveObject
    {
        private readonly Guid nodeId;
        private string? savedNickname;
        private string? savedNotes;
        private string? savedColorHex;
        private string? viewNickname;
        private string? viewNotes;
        private string? viewColorHex;

        public NodeIdentitySettingsViewModel(Guid nodeId, bool isReadOnly)
        {
            this.nodeId = nodeId;
            IsReadOnly = Observable.Return(isReadOnly);
            var profile = App.Current().GetDispatcherContext().FindNode(nodeId);
            savedNickname = profile?.GetNickname();
            savedNotes = profile?.GetLabel();
            savedColorHex = profile?.GetColor()?.Value;
            Undo();
            SavingCommand = ReactiveCommand.Create(Save, IsReadOnly.Select(readOnly => !readOnly));
            UndoCommand = ReactiveCommand.Create(Undo);
        }

        public IObservable<bool> IsReadOnly { get; }

        public string? ViewNickname
        {
            get => viewNickname;
            set => this.RaiseAndSetIfChanged(ref viewNickname, value);
        }

        public string? ViewNotes
        {
            get => viewNotes;
            set => this.RaiseAndSetIfChanged(ref viewNotes, value);
        }

        /// <summary>
        /// The colour as six hex digits (RRGGBB), null for none.
        /// </summary>
        public string? ViewColorHex
        {
            get => viewColorHex;
            set => this.RaiseAndSetIfChanged(ref viewColorHex, value);
        }

        public ReactiveCommand<Unit, Unit> SavingCommand { get; }

        public ReactiveCommand<Unit, Unit> UndoCommand { get; }

        private void Save()
        {
            var context = App.Current().GetDispatcherContext();
            context.Apply(new NodeNicknameUpdate(nodeId, ViewNickname));
            context.Apply(new NodeLabelUpdate(nodeId, ViewNotes, false));
            context.Apply(new NodeColorUpdate(nodeId, ViewColorHex));
            savedNickname = ViewNickname;
            savedNotes = ViewNotes;
            savedColorHex = ViewColorHex;
        }

        private void Undo()
        {
            ViewNickname = savedNickname;
            ViewNotes = savedNotes;
            ViewColorHex = savedColorHex;
        }
    }
}
