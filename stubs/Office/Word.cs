// Stand-in for Word's object model (Microsoft.Office.Interop.Word) as Outlook's mail editor exposes
// it: a document over plain text with a selection, ranges, words, hyperlinks, fonts and table
// widths. Outlook's items (Outlook.cs) keep their body in such a document.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Word
{
    public enum WdUnits
    {
        wdCharacter = 1, wdWord = 2, wdSentence = 3, wdParagraph = 4, wdLine = 5, wdStory = 6, wdScreen = 7,
        wdSection = 8, wdColumn = 9, wdRow = 10, wdWindow = 11, wdCell = 12, wdCharacterFormatting = 13,
        wdParagraphFormatting = 14, wdTable = 15, wdItem = 16
    }

    public enum WdRulerStyle { wdAdjustNone = 0, wdAdjustProportional = 1, wdAdjustFirstColumn = 2, wdAdjustSameWidth = 3 }

    /// <summary>
    /// One Word instance per Outlook application; its selection is the active document's.
    /// </summary>
    public partial class Application
    {
        public Document ActiveDocument { get; internal set; }

        public Selection Selection => ActiveDocument == null ? null : ActiveDocument.ActiveWindow.Selection;
    }

    public partial class Window
    {
        internal Window(Document document)
        {
            Document = document;
            Selection = new Selection(document);
        }

        public Document Document { get; private set; }

        public Selection Selection { get; private set; }
    }

    /// <summary>
    /// A stretch of the document that follows edits: the selection, a hyperlink, a font run or a
    /// table.
    /// </summary>
    internal class Span
    {
        public int Start;
        public int End;
        public bool IsSelection;
        public string Address;
        public string FontName;
        public float? FontSize;
        public bool IsTable;
        public float CellWidth;
        public int LongestCell;
        public bool IsLink { get { return Address != null; } }
    }

    internal class TableState
    {
        public Span Span;
        public float Width;
        public int Cells;
        public int Widest;
    }

    public partial class Document
    {
        private const float PageWidth = 468f;
        internal const string DefaultFontName = "Calibri";
        internal const float DefaultFontSize = 11f;
        private static readonly Regex Junk = new Regex(@"<!--.*?-->|<(script|style|head|title)\b[^>]*>.*?</\1\s*>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        private static readonly Regex Token = new Regex(@"<(/?)([a-zA-Z][a-zA-Z0-9]*)([^>]*)>|<[^>]*>|[^<]+", RegexOptions.Singleline);
        private static readonly HashSet<string> Blocks = new HashSet<string>
        {
            "p", "div", "li", "tr", "table", "ul", "ol", "dl", "dt", "dd", "h1", "h2", "h3", "h4", "h5", "h6", "blockquote", "pre", "hr", "body"
        };

        private readonly StringBuilder _text = new StringBuilder();
        internal readonly List<Span> Spans = new List<Span>();

        /// <summary>Raised when the text changes through Word (ranges, selection, hyperlinks).</summary>
        internal event Action Changed;

        public Document(Application application)
        {
            Application = application;
            ActiveWindow = new Window(this);
            Spans.Add(ActiveWindow.Selection.Span);
        }

        public Application Application { get; private set; }

        public Window ActiveWindow { get; private set; }

        /// <summary>
        /// This range ends at the last character of the text, unlike Word, whose Content also takes
        /// in the document's final paragraph mark, so its End is one higher there.
        /// </summary>
        public Range Content => new Range(this, 0, Length);

        public Hyperlinks Hyperlinks => Content.Hyperlinks;

        public Range Range(object Start = null, object End = null)
        {
            var start = Start == null || Start is System.Reflection.Missing ? 0 : Convert.ToInt32(Start);
            var end = End == null || End is System.Reflection.Missing ? Length : Convert.ToInt32(End);
            return new Range(this, Clamp(start), Math.Max(Clamp(start), Clamp(end)));
        }

        public void Activate()
        {
            Application.ActiveDocument = this;
        }

        internal int Length => _text.Length;

        internal string Text => _text.ToString();

        internal int Clamp(int position)
        {
            return Math.Max(0, Math.Min(position, _text.Length));
        }

        internal string Slice(int start, int end)
        {
            start = Clamp(start);
            end = Math.Max(start, Clamp(end));
            return _text.ToString(start, end - start);
        }

        /// <summary>
        /// Replaces [start, end) with text. Spans after the edit move with it, spans wholly replaced
        /// are dropped (the selection is kept and covers the new text). Returns the clamped start.
        /// </summary>
        internal int Replace(int start, int end, string text, bool raise = true)
        {
            text = text ?? string.Empty;
            start = Clamp(start);
            end = Math.Max(start, Clamp(end));
            _text.Remove(start, end - start).Insert(start, text);
            for (var i = Spans.Count - 1; i >= 0; i--)
            {
                var span = Spans[i];
                if (!span.IsSelection && start < end && start <= span.Start && span.End <= end)
                {
                    Spans.RemoveAt(i);
                    continue;
                }
                span.Start = Map(span.Start, start, end, text.Length, true, span.IsSelection);
                span.End = Map(span.End, start, end, text.Length, false, span.IsSelection);
            }
            RaiseChanged();
            return start;
        }

        private static int Map(int p, int start, int end, int newLength, bool isStart, bool isSelection)
        {
            // Text typed right after a span does not extend it, except for the selection.
            if (p < start || (p == start && start == end && !isStart && !isSelection))
            {
                return p;
            }
            if (p >= end)
            {
                return p + newLength - (end - start);
            }
            return isStart ? start : start + newLength;
        }

        internal void RaiseChanged()
        {
            var changed = Changed;
            if (changed != null)
            {
                changed();
            }
        }

        internal void AddSpan(Span span)
        {
            Spans.Add(span);
        }

        internal Span TableAt(int position)
        {
            return Spans.LastOrDefault(s => s.IsTable && s.Start <= position && position <= s.End);
        }

        internal Span FontAt(int position, Func<Span, bool> has)
        {
            return Spans.LastOrDefault(s => has(s) && s.Start <= position && position <= s.End && s.End > s.Start);
        }

        /// <summary>Sets plain text; links, fonts and tables go, the selection moves to the start.</summary>
        internal void SetText(string text)
        {
            Reset();
            _text.Append(text ?? string.Empty);
        }

        private void Reset()
        {
            _text.Clear();
            Spans.RemoveAll(s => !s.IsSelection);
            ActiveWindow.Selection.SetRange(0, 0);
        }

        /// <summary>
        /// Loads the text of an HTML body: tags stripped, entities decoded, white space collapsed,
        /// paragraph ends and line breaks as '\r', table cells separated by tabs; links and tables
        /// are kept as spans.
        /// </summary>
        internal void LoadHtml(string html)
        {
            Reset();
            var sb = _text;
            Span link = null;
            var tables = new Stack<TableState>();
            foreach (Match m in Token.Matches(Junk.Replace(html ?? string.Empty, string.Empty)))
            {
                if (m.Value[0] != '<')
                {
                    var text = WebUtility.HtmlDecode(Regex.Replace(m.Value, @"[ \t\r\n\f]+", " "));
                    if (sb.Length == 0 || " \r\t".IndexOf(sb[sb.Length - 1]) >= 0)
                    {
                        text = text.TrimStart(' ');
                    }
                    sb.Append(text);
                    continue;
                }
                if (!m.Groups[2].Success)
                {
                    continue;
                }
                var close = m.Groups[1].Length > 0;
                var tag = m.Groups[2].Value.ToLowerInvariant();
                var attributes = m.Groups[3].Value;
                if (tag == "br")
                {
                    Break(sb, true);
                }
                else if (Blocks.Contains(tag))
                {
                    Break(sb, false);
                }
                var table = tables.Count > 0 ? tables.Peek() : null;
                if (tag == "a" && !close)
                {
                    link = new Span { Start = sb.Length, Address = Attribute(attributes, "href") };
                }
                else if (tag == "a" && link != null)
                {
                    link.End = sb.Length;
                    if (link.Address != null && link.End > link.Start)
                    {
                        Spans.Add(link);
                    }
                    link = null;
                }
                else if (tag == "table" && !close)
                {
                    tables.Push(new TableState { Span = new Span { Start = sb.Length, IsTable = true }, Width = Width(Attribute(attributes, "width"), PageWidth) ?? PageWidth });
                }
                else if (tag == "table" && table != null)
                {
                    tables.Pop();
                    var span = table.Span;
                    span.End = sb.Length;
                    span.LongestCell = sb.ToString(span.Start, span.End - span.Start).Split('\t', '\r').Max(c => c.Length);
                    span.CellWidth = span.CellWidth > 0 ? span.CellWidth : table.Width / Math.Max(1, table.Widest);
                    Spans.Add(span);
                }
                else if (tag == "tr" && !close && table != null)
                {
                    table.Cells = 0;
                }
                else if ((tag == "td" || tag == "th") && !close && table != null)
                {
                    if (table.Cells > 0)
                    {
                        TrimEnd(sb);
                        sb.Append('\t');
                    }
                    table.Widest = Math.Max(table.Widest, ++table.Cells);
                    if (table.Span.CellWidth <= 0)
                    {
                        table.Span.CellWidth = Width(Attribute(attributes, "width"), table.Width) ?? 0;
                    }
                }
            }
            TrimEnd(sb);
            while (sb.Length > 0 && sb[sb.Length - 1] == '\r')
            {
                sb.Length--;
                TrimEnd(sb);
            }
            foreach (var span in Spans)
            {
                span.Start = Clamp(span.Start);
                span.End = Clamp(span.End);
            }
        }

        private static void TrimEnd(StringBuilder sb)
        {
            while (sb.Length > 0 && sb[sb.Length - 1] == ' ')
            {
                sb.Length--;
            }
        }

        private static void Break(StringBuilder sb, bool always)
        {
            TrimEnd(sb);
            if (always || (sb.Length > 0 && sb[sb.Length - 1] != '\r'))
            {
                sb.Append('\r');
            }
        }

        private static string Attribute(string attributes, string name)
        {
            var m = Regex.Match(attributes, @"\b" + name + @"\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+))", RegexOptions.IgnoreCase);
            if (!m.Success)
            {
                return null;
            }
            return WebUtility.HtmlDecode(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value);
        }

        /// <summary>An HTML width ("600", "600px" or "50%") in points.</summary>
        private static float? Width(string value, float whole)
        {
            float number;
            if (value == null || !float.TryParse(value.Trim().TrimEnd('%').Replace("px", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return null;
            }
            return value.Trim().EndsWith("%") ? whole * number / 100f : number * 0.75f;
        }

        /// <summary>The HTML of the document text: encoded, line ends as &lt;br&gt;, links as &lt;a href&gt;.</summary>
        internal string ToHtml()
        {
            var text = Text;
            // Only text, line breaks and links are written out. Font runs and tables are dropped,
            // so HTML loaded with LoadHtml loses its table layout and fonts on the way back,
            // whereas Outlook's HTML body keeps that formatting.
            var sb = new StringBuilder("<html><body>");
            var position = 0;
            foreach (var link in Spans.Where(s => s.IsLink).OrderBy(s => s.Start))
            {
                if (link.Start < position || link.End > text.Length)
                {
                    continue;
                }
                sb.Append(Encode(text.Substring(position, link.Start - position)));
                sb.Append("<a href=\"").Append(WebUtility.HtmlEncode(link.Address)).Append("\">");
                sb.Append(Encode(text.Substring(link.Start, link.End - link.Start))).Append("</a>");
                position = link.End;
            }
            sb.Append(Encode(text.Substring(position)));
            return sb.Append("</body></html>").ToString();
        }

        private static string Encode(string text)
        {
            return Regex.Replace(WebUtility.HtmlEncode(text), "\r\n|\r|\n", "<br>");
        }

        /// <summary>
        /// Word's words: a run of letters or digits with its trailing spaces, a run of spaces, a
        /// punctuation mark with its trailing spaces, or a paragraph/line/tab mark on its own.
        /// </summary>
        internal IEnumerable<Range> WordRanges(int start, int end)
        {
            var text = Text;
            var i = start;
            while (i < end)
            {
                var from = i;
                var c = text[i];
                if (c == '\r' || c == '\n' || c == '\t' || c == '\v')
                {
                    i++;
                }
                else if (c == ' ')
                {
                    while (i < end && text[i] == ' ') i++;
                }
                else
                {
                    if (char.IsLetterOrDigit(c) || c == '_')
                    {
                        while (i < end && (char.IsLetterOrDigit(text[i]) || text[i] == '_')) i++;
                    }
                    else
                    {
                        i++;
                    }
                    while (i < end && text[i] == ' ') i++;
                }
                yield return new Range(this, from, i);
            }
        }
    }

    public partial class Range
    {
        private readonly Document _document;

        internal Range(Document document, int start, int end)
        {
            _document = document;
            Start = start;
            End = end;
        }

        public Document Document => _document;

        public Application Application => _document.Application;

        public int Start { get; set; }

        public int End { get; set; }

        /// <summary>Setting replaces the range's text; the range then covers the new text.</summary>
        public string Text
        {
            get { return _document.Slice(Start, End); }
            set
            {
                Start = _document.Replace(Start, End, value);
                End = Start + (value ?? string.Empty).Length;
            }
        }

        public Font Font => new Font(_document, Start, End);

        public Hyperlinks Hyperlinks => new Hyperlinks(_document, Start, End);

        public Words Words => new Words(_document.WordRanges(_document.Clamp(Start), Math.Max(_document.Clamp(Start), _document.Clamp(End))).ToList());

        public void SetRange(int Start, int End)
        {
            this.Start = Start;
            this.End = End;
        }

        /// <summary>Deletes the text; a collapsed range deletes Count characters after it.</summary>
        public int Delete(object Unit = null, object Count = null)
        {
            // Unit is ignored and Count always counts characters, while Word deletes Count units
            // of the given Unit (words, paragraphs and so on). Word returns the number of units
            // deleted, but this stub returns only 1 or 0.
            var count = Count == null || Count is System.Reflection.Missing ? 1 : Convert.ToInt32(Count);
            var end = Start == End ? _document.Clamp(Start + count) : End;
            if (end <= _document.Clamp(Start))
            {
                return 0;
            }
            Start = _document.Replace(Start, end, string.Empty);
            End = Start;
            return 1;
        }
    }

    public partial class Selection
    {
        private readonly Document _document;
        internal readonly Span Span = new Span { IsSelection = true };

        internal Selection(Document document)
        {
            _document = document;
        }

        public Document Document => _document;

        public int Start
        {
            get { return Span.Start; }
            set
            {
                Span.Start = _document.Clamp(value);
                Span.End = Math.Max(Span.Start, Span.End);
            }
        }

        public int End
        {
            get { return Span.End; }
            set
            {
                Span.End = _document.Clamp(value);
                Span.Start = Math.Min(Span.Start, Span.End);
            }
        }

        /// <summary>
        /// An insertion point reads as the character after it, at the end as the document's final
        /// paragraph mark (which the text here leaves out).
        /// </summary>
        public string Text
        {
            get { return Start < End ? Range.Text : Start < _document.Length ? _document.Slice(Start, Start + 1) : "\r"; }
            set { Range.Text = value; }
        }

        public Range Range => new Range(_document, Start, End);

        public Font Font => Range.Font;

        public Cells Cells => new Cells(Table());

        public Columns Columns => new Columns(Table());

        public void SetRange(int Start, int End)
        {
            Span.Start = _document.Clamp(Start);
            Span.End = Math.Max(Span.Start, _document.Clamp(End));
        }

        /// <summary>
        /// Moves the end by characters, words or to the story's ends; moving it before the start
        /// collapses the selection there. Returns the units moved.
        /// </summary>
        public int MoveEnd(object Unit = null, object Count = null)
        {
            var unit = Unit == null || Unit is System.Reflection.Missing ? WdUnits.wdCharacter : (WdUnits)Convert.ToInt32(Unit);
            var count = Count == null || Count is System.Reflection.Missing ? 1 : Convert.ToInt32(Count);
            int target;
            var moved = 0;
            if (unit == WdUnits.wdCharacter)
            {
                target = _document.Clamp(End + count);
                moved = Math.Abs(target - End);
            }
            else if (unit == WdUnits.wdWord)
            {
                var bounds = _document.WordRanges(0, _document.Length).Select(r => r.End).ToList();
                bounds.Insert(0, 0);
                target = End;
                for (var i = 0; i < Math.Abs(count); i++)
                {
                    var next = count > 0 ? bounds.Where(b => b > target).DefaultIfEmpty(-1).Min() : bounds.Where(b => b < target).DefaultIfEmpty(-1).Max();
                    if (next < 0)
                    {
                        break;
                    }
                    target = next;
                    moved++;
                }
            }
            else if (unit == WdUnits.wdStory)
            {
                target = count > 0 ? _document.Length : 0;
                moved = target == End ? 0 : 1;
            }
            else
            {
                // Word also moves the end by lines, sentences, paragraphs, cells and other units,
                // but this stub throws for every unit other than characters, words and the story.
                throw new NotSupportedException("MoveEnd by " + unit);
            }
            Span.End = target;
            Span.Start = Math.Min(Span.Start, target);
            return count < 0 ? -moved : moved;
        }

        private Span Table()
        {
            var table = _document.TableAt(Start);
            if (table == null)
            {
                throw new COMException("This command is not available because the selection is not in a table.");
            }
            return table;
        }
    }

    public partial class Words : IEnumerable<Range>
    {
        private readonly List<Range> _words;

        internal Words(List<Range> words)
        {
            _words = words;
        }

        public int Count => _words.Count;

        public IEnumerator<Range> GetEnumerator()
        {
            return _words.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>The font of a range: setting records a run; reading gives the run at the start.</summary>
    public partial class Font
    {
        private readonly Document _document;
        private readonly int _start;
        private readonly int _end;

        internal Font(Document document, int start, int end)
        {
            _document = document;
            _start = start;
            _end = end;
        }

        public string Name
        {
            get
            {
                // Reading gives the run covering the range's start, even when the range mixes
                // fonts. Word gives an empty name and a size of 9999999 (wdUndefined) for mixed
                // ranges. Fonts set in loaded HTML are not recorded, so such text reads as Calibri
                // 11 here.
                var run = _document.FontAt(_start, s => s.FontName != null);
                return run == null ? Document.DefaultFontName : run.FontName;
            }
            set { _document.AddSpan(new Span { Start = _start, End = _end, FontName = value }); }
        }

        public float Size
        {
            get
            {
                var run = _document.FontAt(_start, s => s.FontSize != null);
                return run == null ? Document.DefaultFontSize : run.FontSize.Value;
            }
            set { _document.AddSpan(new Span { Start = _start, End = _end, FontSize = value }); }
        }
    }

    public partial class Hyperlinks : IEnumerable<Hyperlink>
    {
        private readonly Document _document;
        private readonly int _start;
        private readonly int _end;

        internal Hyperlinks(Document document, int start, int end)
        {
            _document = document;
            _start = start;
            _end = end;
        }

        private List<Hyperlink> Links
        {
            get
            {
                // Links overlapping the range, or holding it when it is collapsed.
                return _document.Spans.Where(s => s.IsLink && (_start == _end ? s.Start <= _start && _start <= s.End : s.Start < _end && s.End > _start))
                    .OrderBy(s => s.Start).Select(s => new Hyperlink(_document, s)).ToList();
            }
        }

        public int Count => Links.Count;

        public Hyperlink this[object Index] => Links[Convert.ToInt32(Index) - 1];

        /// <summary>
        /// Makes Anchor (a Range or the Selection) a link to Address: its text becomes
        /// TextToDisplay when given (the address when the anchor is empty), and links it overlaps
        /// are removed.
        /// </summary>
        public Hyperlink Add(object Anchor, object Address = null, object SubAddress = null, object ScreenTip = null, object TextToDisplay = null, object Target = null)
        {
            var range = Anchor as Range ?? (Anchor is Selection ? ((Selection)Anchor).Range : null);
            if (range == null)
            {
                throw new ArgumentException("Anchor must be a Range.", "Anchor");
            }
            // SubAddress, ScreenTip and Target are ignored, while Word stores them on the new
            // hyperlink.
            var address = Text(Address) ?? string.Empty;
            var display = Text(TextToDisplay);
            if (display != null || range.Start == range.End)
            {
                range.Text = display ?? address;
            }
            _document.Spans.RemoveAll(s => s.IsLink && s.Start < range.End && s.End > range.Start);
            var span = new Span { Start = range.Start, End = range.End, Address = address };
            _document.AddSpan(span);
            _document.RaiseChanged();
            return new Hyperlink(_document, span);
        }

        private static string Text(object value)
        {
            return value == null || value is System.Reflection.Missing ? null : value.ToString();
        }

        public IEnumerator<Hyperlink> GetEnumerator()
        {
            return Links.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public partial class Hyperlink
    {
        private readonly Document _document;
        private readonly Span _span;

        internal Hyperlink(Document document, Span span)
        {
            _document = document;
            _span = span;
        }

        public string Address => _span.Address;

        public string TextToDisplay => _document.Slice(_span.Start, _span.End);

        public Range Range => new Range(_document, _span.Start, _span.End);

        /// <summary>Removes the link and keeps its text.</summary>
        public void Delete()
        {
            _document.Spans.Remove(_span);
            _document.RaiseChanged();
        }
    }

    /// <summary>The cells of the table at the selection (all cells of a table share one width).</summary>
    public partial class Cells
    {
        private readonly Span _table;

        internal Cells(Span table)
        {
            _table = table;
        }

        public float Width
        {
            get { return _table.CellWidth; }
            set { _table.CellWidth = value; }
        }

        /// <summary>Fits the width to the longest cell text (about 5.5 pt a character plus padding).</summary>
        public void AutoFit()
        {
            _table.CellWidth = Math.Max(1, _table.LongestCell) * 5.5f + 10.8f;
        }

        public void SetWidth(float ColumnWidth, WdRulerStyle RulerStyle)
        {
            // RulerStyle is ignored and the one width of the whole table is set, while Word uses
            // RulerStyle to decide how the other cells of the row adjust.
            _table.CellWidth = ColumnWidth;
        }
    }

    public partial class Columns
    {
        private readonly Span _table;

        internal Columns(Span table)
        {
            _table = table;
        }

        public float Width
        {
            get { return _table.CellWidth; }
            set { _table.CellWidth = value; }
        }

        public void AutoFit()
        {
            new Cells(_table).AutoFit();
        }

        public void SetWidth(float ColumnWidth, WdRulerStyle RulerStyle)
        {
            // As in Cells.SetWidth, RulerStyle is ignored and every column of the table takes this
            // width.
            _table.CellWidth = ColumnWidth;
        }
    }
}
