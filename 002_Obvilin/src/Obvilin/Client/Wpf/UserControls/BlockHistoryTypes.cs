using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Obvilin.Client.Wpf.UserControls
{
    /// <summary>
    /// What a block history row stands for; its text is the row's caption.
    /// </summary>
    public class BlockIdentity
    {
        private readonly string _name;

        public BlockIdentity(string name)
        {
            _name = name;
        }

        public override string ToString()
        {
            return _name;
        }
    }

    /// <summary>
    /// One series of intervals a block history row draws.
    /// </summary>
    public class Review
    {
        public Measurement[] Measurements { get; set; }
    }

    /// <summary>
    /// An interval; an ongoing one runs to the row's right edge, one not acceptable is drawn red.
    /// </summary>
    public class Measurement
    {
        public DateTime Begin { get; set; }
        public DateTime End { get; set; }
        public bool IsOnGoing { get; set; }
        public bool IsAcceptablePerformance { get; set; }
    }

    /// <summary>
    /// The list that holds block history rows; each row registers with it on its first render.
    /// </summary>
    public class ucBlockHistory : ItemsControl
    {
        private readonly List<ucBlockHistoryRow> _rows = new List<ucBlockHistoryRow>();

        public void RegisterRow(ucBlockHistoryRow row)
        {
            _rows.Add(row);
        }
    }
}
