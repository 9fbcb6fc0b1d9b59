#nullable enable
using System;
using System.Collections.Generic;
using Obvilin.Core.Common.LocalDatabase;
using Microsoft.Data.Sqlite;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;
using System.Linq;
using System.Threading.Tasks;
sealed partial class BlockDatabase : LocalDatabase
{
 static partial class RecordTableSchema
 {
 static RecordTableSchema() {
 // The first argument is the column name stored in the database, and it differs from the field
 // name. Queries and upgrade checks match on that string, not on the field.
 IsActive = new SqliteTableColumnDef<bool>("Clear", "BOOLEAN", false, null);
 Name = new SqliteTableColumnDef<string>("Name", "TEXT", false, null);
 Description = new SqliteTableColumnDef<string>("Value", "TEXT", false, null);
 CreatedAt = new SqliteTableColumnDef<long>("ApplicationID", "BOOLEAN", false, null);
 UpdatedAt = new SqliteTableColumnDef<long>("PeerID", "BOOLEAN", false, null);
 ExpiresAt = new SqliteTableColumnDef<long>("SystemID", "BOOLEAN", false, null);
 Payload = new SqliteTableColumnDef<byte[]>("HMAC", "BLOB", false, null);
 Sequence = new SqliteTableColumnDef<long>("ttl", "BOOLEAN", false, null);
 // Only this column gets the last argument, here the ID column of the key-value table. Every other
 // column passes null.
 IdColumn = new SqliteTableColumnDef<long>("ID", "BOOLEAN", false, KeyValueTableSchema.Table.IDColumn);
 Size = new SqliteTableColumnDef<long>("timeSent", "BOOLEAN", false, null);
 // The only column here created as nullable (the third argument is true). Its type is long? to
 // match.
 ParentId = new SqliteTableColumnDef<long?>("ResponseApplicationID", "BOOLEAN", true, null);
 IsDeleted = new SqliteTableColumnDef<bool>("ResponseRequested", "BOOLEAN", false, null);
 // Each column must also be added below, or it is not part of Schema even though its field is set.
 var table = new SqliteTableDef("RequestData", "main");
 table.Add(IsActive);
 table.Add(Name);
 table.Add(Description);
 table.Add(CreatedAt);
 table.Add(UpdatedAt);
 table.Add(ExpiresAt);
 table.Add(Payload);
 table.Add(Sequence);
 table.Add(IdColumn);
 table.Add(Size);
 table.Add(ParentId);
 table.Add(IsDeleted);
 Schema = table;
 }}
 public sealed class ScanSession : IEquatable<ScanSession>
 {
 long SessionId;
 DateTime StartedUtc;
 DateTime EndedUtc;
 DateTime? PausedUtc;
 string Label;
 long Revision;
 IReadOnlyList<CacheItem> Pages;
 IReadOnlyList<TextQuad> Tags;
 string? notes;
 public ScanSession(long sessionId, DateTime startedUtc, DateTime endedUtc, DateTime? pausedUtc, string label, long revision, IReadOnlyList<CacheItem> pages, IReadOnlyList<TextQuad> tags, string? notes) {
 SessionId = sessionId;
 StartedUtc = startedUtc;
 EndedUtc = endedUtc;
 PausedUtc = pausedUtc;
 Label = label;
 Revision = revision;
 Pages = pages;
 Tags = tags;
 this.notes = notes;
 }
 /// <summary>
 /// Shallow copy: Pages and Tags are the same list references as in the original. A change made
 /// through one of those lists shows in both sessions.
 /// </summary>
 protected ScanSession(ScanSession original) {
 SessionId = original.SessionId;
 StartedUtc = original.StartedUtc;
 EndedUtc = original.EndedUtc;
 PausedUtc = original.PausedUtc;
 Label = original.Label;
 Revision = original.Revision;
 Pages = original.Pages;
 Tags = original.Tags;
 notes = original.notes;
 }
 protected Type RuntimeType()
 {
 return typeof(ScanSession);
 }
 public long GetSessionId()
 {
 return SessionId;
 }
 public void SetSessionId(long sessionId)
 {
 SessionId = sessionId;
 }
 public DateTime GetStartedUtc()
 {
 return StartedUtc;
 }
 public void SetStartedUtc(DateTime startedUtc)
 {
 StartedUtc = startedUtc;
 }
 public DateTime GetEndedUtc()
 {
 return EndedUtc;
 }
 public void SetEndedUtc(DateTime endedUtc)
 {
 EndedUtc = endedUtc;
 }
 public DateTime? GetPausedUtc()
 {
 return PausedUtc;
 }
 public void SetPausedUtc(DateTime? pausedUtc)
 {
 PausedUtc = pausedUtc;
 }
 public string GetLabel()
 {
 return Label;
 }
 public void SetLabel(string label)
 {
 Label = label;
 }
 public long GetRevision()
 {
 return Revision;
 }
 public void SetRevision(long revision)
 {
 Revision = revision;
 }
 public IReadOnlyList<CacheItem> GetPages()
 {
 return Pages;
 }
 public void SetPages(IReadOnlyList<CacheItem> pages)
 {
 Pages = pages;
 }
 public IReadOnlyList<TextQuad> GetTags()
 {
 return Tags;
 }
 public void SetTags(IReadOnlyList<TextQuad> tags)
 {
 Tags = tags;
 }
 public string? Notes
 {
 get
 {
 return notes;
 }
 set
 {
 notes = value;
 }
 }
 public override string ToString()
 {
 var builder = new StringBuilder();
 builder.Append("Obvilin.Service.BlockDatabase.ScanSession");
 builder.Append(" {");
 // AppendFields always returns true, so a space always comes before the closing brace, for example
 // "... { SessionId = 1, ... }".
 if (AppendFields(builder)) {
 builder.Append(' ');
 }
 builder.Append('}');
 return builder.ToString();
 }
 protected bool AppendFields(StringBuilder builder)
 {
 // Throws InsufficientExecutionStackException instead of overflowing the stack when formatting
 // nests too deeply. Appending Pages and Tags calls their own ToString().
 RuntimeHelpers.EnsureSufficientExecutionStack();
 builder.Append("SessionId = ");
 builder.Append(GetSessionId());
 builder.Append(", StartedUtc = ");
 builder.Append(GetStartedUtc());
 builder.Append(", EndedUtc = ");
 builder.Append(GetEndedUtc());
 builder.Append(", PausedUtc = ");
 builder.Append(GetPausedUtc());
 builder.Append(", Label = ");
 builder.Append(GetLabel());
 builder.Append(", Revision = ");
 builder.Append(GetRevision());
 builder.Append(", Pages = ");
 builder.Append(GetPages());
 builder.Append(", Tags = ");
 builder.Append(GetTags());
 builder.Append(", Notes = ");
 builder.Append(Notes);
 return true;
 }
 public static bool operator !=(ScanSession? left, ScanSession? right)
 {
 return !(left == right);
 }
 public static bool operator ==(ScanSession? left, ScanSession? right)
 {
 // Checking references first makes two nulls equal. Checking that left is not null means a null
 // left operand never calls Equals.
 return object.ReferenceEquals(left, right) ||
 left is not null && left.Equals(right);
 }
 public override int GetHashCode()
 {
 // This must hash exactly the fields that Equals compares, RuntimeType() included. Otherwise equal
 // sessions could hash differently and be lost as dictionary or set keys.
 return ((((((((EqualityComparer<Type>.Default.GetHashCode(RuntimeType()) * -1521134295 + EqualityComparer<long>.Default.GetHashCode(SessionId)) * -1521134295 + EqualityComparer<DateTime>.Default.GetHashCode(StartedUtc)) * -1521134295 + EqualityComparer<DateTime>.Default.GetHashCode(EndedUtc)) * -1521134295 + EqualityComparer<DateTime?>.Default.GetHashCode(PausedUtc)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Label)) * -1521134295 + EqualityComparer<long>.Default.GetHashCode(Revision)) * -1521134295 + EqualityComparer<IReadOnlyList<CacheItem>>.Default.GetHashCode(Pages)) * -1521134295 + EqualityComparer<IReadOnlyList<TextQuad>>.Default.GetHashCode(Tags)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(notes);
 }
 public override bool Equals(object? obj)
 {
 return Equals(obj as ScanSession);
 }
 public bool Equals(ScanSession? other)
 {
 // Both objects must have the same RuntimeType(), so a different type never equals this one. Pages
 // and Tags are compared through the list objects' own Equals, not item by item. A Clone() shares
 // those lists and so compares equal, but a new list holding the same items counts as equal only
 // if its type overrides Equals.
 return object.ReferenceEquals(this, other) ||
 other is not null &&
 RuntimeType() == other.RuntimeType() &&
 EqualityComparer<long>.Default.Equals(SessionId, other.SessionId) &&
 EqualityComparer<DateTime>.Default.Equals(StartedUtc, other.StartedUtc) &&
 EqualityComparer<DateTime>.Default.Equals(EndedUtc, other.EndedUtc) &&
 EqualityComparer<DateTime?>.Default.Equals(PausedUtc, other.PausedUtc) &&
 EqualityComparer<string>.Default.Equals(Label, other.Label) &&
 EqualityComparer<long>.Default.Equals(Revision, other.Revision) &&
 EqualityComparer<IReadOnlyList<CacheItem>>.Default.Equals(Pages, other.Pages) &&
 EqualityComparer<IReadOnlyList<TextQuad>>.Default.Equals(Tags, other.Tags) &&
 EqualityComparer<string>.Default.Equals(notes, other.notes);
 }
 public ScanSession Clone()
 {
 return new ScanSession(this);
 }
 public void Deconstruct(out long sessionId, out DateTime startedUtc, out DateTime endedUtc, out DateTime? pausedUtc, out string label, out long revision, out IReadOnlyList<CacheItem> pages, out IReadOnlyList<TextQuad> tags, out string? notes)
 {
 sessionId = GetSessionId();
 startedUtc = GetStartedUtc();
 endedUtc = GetEndedUtc();
 pausedUtc = GetPausedUtc();
 label = GetLabel();
 revision = GetRevision();
 pages = GetPages();
 tags = GetTags();
 notes = Notes;
 }
 }
 sealed class CompositeExpression : RecordDescriber
 {
 private readonly ExpressionNode Left;
 private readonly string Separator;
 private readonly ExpressionNode Right;
 public CompositeExpression(ExpressionNode left, string separator, ExpressionNode right)
 {
 Left = left;
 Separator = separator;
 Right = right;
 }
 public ExpressionNode GetLeft()
 {
 return Left;
 }
 public string GetSeparator()
 {
 return Separator;
 }
 public ExpressionNode GetRight()
 {
 return Right;
 }
 public override string ResolveName(ref ExpressionContext context)
 {
 // Left is resolved before right, and both use the same context by reference. Any change one node
 // makes to the context is seen by the next, so keep this order.
 var left = GetLeft().ResolveValue(ref context);
 var right = GetRight().ResolveValue(ref context);
 // With left "a", separator "-" and right "b", the result is "a CONCAT - CONCAT b".
 return left + " CONCAT " + GetSeparator() + " CONCAT " + right;
 }
 }
 [EditorBrowsable(EditorBrowsableState.Never)]
 static class LogTableSchema
 {
 internal static readonly SqliteTableColumnDef<string> Key;
 internal static readonly SqliteTableColumnDef<string> Value2;
 internal static readonly SqliteTableColumnDef<long> Revision;
 internal static readonly SqliteTableColumnDef<long> CreatedAt;
 internal static readonly SqliteTableColumnDef<long> UpdatedAt;
 internal static readonly SqliteTableColumnDef<long> RecordId;
 internal static readonly SqliteTableColumnDef<long?> ParentId;
 internal static readonly SqliteTableColumnDef<string> Note;
 internal static readonly SqliteTableColumnDef<bool> IsHidden;
 internal static readonly SqliteTableDef Schema;
 static LogTableSchema() {
 Key = new SqliteTableColumnDef<string>("HostAddress", "TEXT", false, null);
 Value2 = new SqliteTableColumnDef<string>("AdvertisedEndpoints", "TEXT", false, null);
 Revision = new SqliteTableColumnDef<long>("ApplicationID", "BOOLEAN", false, null);
 CreatedAt = new SqliteTableColumnDef<long>("PeerID", "BOOLEAN", false, null);
 UpdatedAt = new SqliteTableColumnDef<long>("SystemID", "BOOLEAN", false, null);
 // Like the record table's ID, this passes another table's ID column as the last argument, here
 // from BlockTableSet.
 RecordId = new SqliteTableColumnDef<long>("ID", "BOOLEAN", false, BlockTableSet.Table.IDColumn);
 // PreviousID and MasterKey are the nullable columns of this table. Keep the C# types nullable
 // where the definition is long?.
 ParentId = new SqliteTableColumnDef<long?>("PreviousID", "BOOLEAN", true, null);
 Note = new SqliteTableColumnDef<string>("MasterKey", "TEXT", true, null);
 IsHidden = new SqliteTableColumnDef<bool>("IsLocalhost", "BOOLEAN", false, null);
 // The add order below follows the field order above. Keep new columns in both places.
 var table = new SqliteTableDef("Advertisements", "main");
 table.Add(Key);
 table.Add(Value2);
 table.Add(Revision);
 table.Add(CreatedAt);
 table.Add(UpdatedAt);
 table.Add(RecordId);
 table.Add(ParentId);
 table.Add(Note);
 table.Add(IsHidden);
 Schema = table;
 }}
 static class CacheTableSchema
 {
 /// <summary>
 /// C# runs static initializers in text order. Table must stay above IdColumn, because IdColumn
 /// reads it through GetTable(); moved below, GetTable() would still return null at that point.
 /// </summary>
 static readonly SqliteTableDef Table = CacheTableColumns.Schema;
 static readonly SqliteTableColumnDef<long> IdColumn = GetTable().IDColumn;
 static readonly SqliteTableColumnDef<long> Sequence = CacheTableColumns.Sequence;
 static readonly SqliteTableColumnDef<string> NameColumn = CacheTableColumns.Name;
 static readonly SqliteTableColumnDef<long> SizeColumn = CacheTableColumns.Size;
 static readonly SqliteTableColumnDef<string> DescriptionColumn = CacheTableColumns.Description;
 static readonly SqliteTableColumnDef<long> OffsetColumn = CacheTableColumns.Offset;
 static readonly SqliteTableIndexDef Index = CacheTableColumns.Index;
 public static SqliteTableDef GetTable()
 {
 return Table;
 }
 public static SqliteTableColumnDef<long> GetIdColumn()
 {
 return IdColumn;
 }
 public static SqliteTableColumnDef<long> GetSequenceColumn()
 {
 return Sequence;
 }
 public static SqliteTableColumnDef<string> GetNameColumn()
 {
 return NameColumn;
 }
 public static SqliteTableColumnDef<long> GetSizeColumn()
 {
 return SizeColumn;
 }
 public static SqliteTableColumnDef<string> GetDescriptionColumn()
 {
 return DescriptionColumn;
 }
 public static SqliteTableColumnDef<long> GetOffsetColumn()
 {
 return OffsetColumn;
 }
 public static SqliteTableIndexDef GetIndex()
 {
 return Index;
 }
 public static SqliteTableDef.IInserter CreateInserter(SqliteConnection connection)
 {
 return GetTable().GetInserter(connection);
 }
 public static SqliteTableDef.IUpdater CreateUpdater(SqliteConnection connection)
 {
 return GetTable().GetUpdater(connection);
 }
 }
 public struct ExportRecord : IEquatable<ExportRecord>
 {
 long Key;
 string Title;
 long? ParentKey;
 long Version;
 Guid SourceGuid;
 Guid TargetGuid;
 /// <summary>
 /// Title is not checked, so it may be null. Equality, hashing and ToString all accept null.
 /// </summary>
 public ExportRecord(long key, string title, long? parentKey, long version, Guid sourceGuid, Guid targetGuid) {
 Key = key;
 Title = title;
 ParentKey = parentKey;
 Version = version;
 SourceGuid = sourceGuid;
 TargetGuid = targetGuid;
 }
 public long GetKey() {
 return Key;
 }
 public void SetKey(long key) {
 Key = key;
 }
 public string GetTitle() {
 return Title;
 }
 public void SetTitle(string title) {
 Title = title;
 }
 public long? GetParentKey() {
 return ParentKey;
 }
 public void SetParentKey(long? parentKey) {
 ParentKey = parentKey;
 }
 public long GetVersion() {
 return Version;
 }
 public void SetVersion(long version) {
 Version = version;
 }
 public Guid GetSourceGuid() {
 return SourceGuid;
 }
 public void SetSourceGuid(Guid sourceGuid) {
 SourceGuid = sourceGuid;
 }
 public Guid GetTargetGuid() {
 return TargetGuid;
 }
 public void SetTargetGuid(Guid targetGuid) {
 TargetGuid = targetGuid;
 }
 public override string ToString()
 {
 var builder = new StringBuilder();
 builder.Append("Obvilin.Service.BlockDatabase.ExportRecord");
 builder.Append(" {");
 if (AppendFields(builder)) {
 builder.Append(' ');
 }
 builder.Append('}');
 return builder.ToString();
 }
 private bool AppendFields(StringBuilder builder)
 {
 builder.Append("Key = ");
 builder.Append(GetKey());
 builder.Append(", Title = ");
 builder.Append(GetTitle());
 builder.Append(", ParentKey = ");
 builder.Append(GetParentKey());
 builder.Append(", Version = ");
 builder.Append(GetVersion());
 builder.Append(", SourceGuid = ");
 builder.Append(GetSourceGuid());
 builder.Append(", TargetGuid = ");
 builder.Append(GetTargetGuid());
 return true;
 }
 public static bool operator !=(ExportRecord left, ExportRecord right)
 {
 return !(left == right);
 }
 public static bool operator ==(ExportRecord left, ExportRecord right)
 {
 // A default(ExportRecord) has a null Title. The default string comparer handles null, so such
 // values compare and hash without throwing.
 return left.Equals(right);
 }
 public override int GetHashCode()
 {
 // Must cover the same six fields that Equals compares, in step with it.
 return ((((EqualityComparer<long>.Default.GetHashCode(Key) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Title)) * -1521134295 + EqualityComparer<long?>.Default.GetHashCode(ParentKey)) * -1521134295 + EqualityComparer<long>.Default.GetHashCode(Version)) * -1521134295 + EqualityComparer<Guid>.Default.GetHashCode(SourceGuid)) * -1521134295 + EqualityComparer<Guid>.Default.GetHashCode(TargetGuid);
 }
 public override bool Equals(object? obj)
 {
 return obj is ExportRecord other && Equals(other);
 }
 public bool Equals(ExportRecord other)
 {
 return
 EqualityComparer<long>.Default.Equals(Key, other.Key) &&
 EqualityComparer<string>.Default.Equals(Title, other.Title) &&
 EqualityComparer<long?>.Default.Equals(ParentKey, other.ParentKey) &&
 EqualityComparer<long>.Default.Equals(Version, other.Version) &&
 EqualityComparer<Guid>.Default.Equals(SourceGuid, other.SourceGuid) &&
 EqualityComparer<Guid>.Default.Equals(TargetGuid, other.TargetGuid);
 }
 public void Deconstruct(out long key, out string title, out long? parentKey, out long version, out Guid sourceGuid, out Guid targetGuid)
 {
 key = GetKey();
 title = GetTitle();
 parentKey = GetParentKey();
 version = GetVersion();
 sourceGuid = GetSourceGuid();
 targetGuid = GetTargetGuid();
 }
 }
 sealed class LiteralExpression : ExpressionNode
 {
 private readonly string Text;
 public LiteralExpression(string text)
 {
 Text = text;
 }
 public string GetText()
 {
 return Text;
 }
 /// <summary>
 /// Ignores the context and always returns the stored text unchanged.
 /// </summary>
 public override string ResolveValue(ref ExpressionContext context)
 {
 return GetText();
 }
 }
 sealed class AddColumnOperation : DatabaseOperation
 {
 public AddColumnOperation()
 {
 }
 /// <summary>
 /// This name is what the upgrade step reports. The work itself targets the column returned by
 /// SchemaAccessor.GetPayloadColumn().
 /// </summary>
 public override string OperationName => "Add AdvertisedEndpoints";
 public override async Task<bool> Perform(BlockDatabase database, SqliteConnection connection, Action<string> log)
 {
 // Add the column only when the table lacks one with that name, so the step can run again on an
 // upgraded database without failing on a duplicate column. Existing rows get the empty string as
 // their value for the new column.
 if (!Enumerable.Any(SchemaAccessor.GetTable().GetColumns(connection), column => column.Item1 == SchemaAccessor.GetPayloadColumn().ColumnName))
 SchemaAccessor.GetTable().AlterTableAddTableColumn(connection, SchemaAccessor.GetPayloadColumn(), string.Empty);
 // This runs whether or not the column was just added, so any later edit to the index definition
 // must still work when the index already exists.
 CreateIndexes(connection, new SqliteTableIndexDef[] { SchemaAccessor.GetIndex() });
 return true;
 }
 }
 sealed class AddNullableColumnOperation2 : DatabaseOperation
 {
 public AddNullableColumnOperation2()
 {
 }
 /// <summary>
 /// This name is what the upgrade step reports. The column added is
 /// ObservationTableAccessor.GetExpiresColumn().
 /// </summary>
 public override string OperationName => "Add IsLocalhost to Advertisements";
 public override async Task<bool> Perform(BlockDatabase database, SqliteConnection connection, Action<string> log)
 {
 // Same guard as the other upgrade step: the column is added only when missing. Because the
 // default is null, rows already in the table read back null, and readers must handle that.
 if (!Enumerable.Any(ObservationTableAccessor.GetTable().GetColumns(connection), column => column.Item1 == ObservationTableAccessor.GetExpiresColumn().ColumnName))
 ObservationTableAccessor.GetTable().AlterTableAddTableColumn(connection, ObservationTableAccessor.GetExpiresColumn(), default(long?));
 return true;
 }
 }
 public sealed partial class ArchivedSession : IEquatable<ArchivedSession>
 {
 long SessionId;
 DateTime StartedUtc;
 DateTime EndedUtc;
 string Label;
 long Revision;
 IReadOnlyList<CacheItem> Items;
 public ArchivedSession(long sessionId, DateTime startedUtc, DateTime endedUtc, string label, long revision, IReadOnlyList<CacheItem> items) {
 SessionId = sessionId;
 StartedUtc = startedUtc;
 EndedUtc = endedUtc;
 Label = label;
 Revision = revision;
 Items = items;
 }
 /// <summary>
 /// Shallow copy: Items is shared with the original, not duplicated.
 /// </summary>
 protected ArchivedSession(ArchivedSession original) {
 SessionId = original.SessionId;
 StartedUtc = original.StartedUtc;
 EndedUtc = original.EndedUtc;
 Label = original.Label;
 Revision = original.Revision;
 Items = original.Items;
 }
 /// <summary>
 /// Returns the exact type, so a value of another type is not treated as equal.
 /// </summary>
 protected Type GetEqualityContract()
 {
 return typeof(ArchivedSession);
 }
 public long GetSessionId()
 {
 return SessionId;
 }
 public void SetSessionId(long sessionId)
 {
 SessionId = sessionId;
 }
 public DateTime GetStartedUtc()
 {
 return StartedUtc;
 }
 public void SetStartedUtc(DateTime startedUtc)
 {
 StartedUtc = startedUtc;
 }
 public DateTime GetEndedUtc()
 {
 return EndedUtc;
 }
 public void SetEndedUtc(DateTime endedUtc)
 {
 EndedUtc = endedUtc;
 }
 public string GetLabel()
 {
 return Label;
 }
 public void SetLabel(string label)
 {
 Label = label;
 }
 public long GetRevision()
 {
 return Revision;
 }
 public void SetRevision(long revision)
 {
 Revision = revision;
 }
 public IReadOnlyList<CacheItem> GetItems()
 {
 return Items;
 }
 public void SetItems(IReadOnlyList<CacheItem> items)
 {
 Items = items;
 }
 public override string ToString()
 {
 var builder = new StringBuilder();
 builder.Append("Obvilin.Service.BlockDatabase.ArchivedSession");
 builder.Append(" {");
 if (PrintMembers(builder)) {
 builder.Append(' ');
 }
 builder.Append('}');
 return builder.ToString();
 }
 }
}
