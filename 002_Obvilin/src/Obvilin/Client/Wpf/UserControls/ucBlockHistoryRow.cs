/*
 * Draws one day of review measurements as shaded bars across the row's width, with an identity
 * label on top. Four dependency properties feed the drawing: TargetDate and BlockData are
 * registered with AffectsRender so new values trigger OnRender, and the two highlight flags call
 * InvalidateVisual in their setters. On its first render the row climbs the visual tree to the
 * nearest ucBlockHistory and registers itself there.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Obvilin.Client.Wpf.UserControls {
  public partial class ucBlockHistoryRow : UserControl {
    /// <summary>
    /// Set on the first OnRender so the tree search and RegisterRow run once, even when no
    /// ucBlockHistory ancestor is found.
    /// </summary>
    private Boolean _hasRegistered = false;
    public ucBlockHistoryRow() {
      //Required to initialize variables
      InitializeComponent();
    }
    //Target date property
    public static readonly DependencyProperty TargetDateProperty;
    /// <summary>
    /// Registers all four dependency properties before any instance exists; only TargetDate and
    /// BlockData carry AffectsRender metadata.
    /// </summary>
    static ucBlockHistoryRow() {
      TargetDateProperty = DependencyProperty.Register( "TargetDate", typeof( DateTime ), typeof( ucBlockHistoryRow ), new FrameworkPropertyMetadata( default( DateTime ), FrameworkPropertyMetadataOptions.AffectsRender ) );
      //Is in highlighted ListItem property
      InHighlightedListItemProperty = DependencyProperty.Register( "InHighlightedListItem", typeof( Boolean ), typeof( ucBlockHistoryRow ), new UIPropertyMetadata( false ) );
      //Is in focused ListBox property
      IsInFocusedListBoxProperty = DependencyProperty.Register( "IsInFocusedListBox", typeof( Boolean ), typeof( ucBlockHistoryRow ), new PropertyMetadata( false ) );
      //BlockData property
      BlockDataProperty = DependencyProperty.Register( "BlockData", typeof( Tuple<BlockIdentity, Review[]> ), typeof( ucBlockHistoryRow ), new FrameworkPropertyMetadata( null, FrameworkPropertyMetadataOptions.AffectsRender ) );
    }
    public DateTime TargetDate {
      get {
        DateTime Value = (DateTime)GetValue( TargetDateProperty );
        return Value;
      }
      set {
        SetValue( TargetDateProperty, value );
      }
    }
    
    public static readonly DependencyProperty InHighlightedListItemProperty;
    public Boolean InHighlightedListItem {
      get {
        Boolean Value = (Boolean)GetValue( InHighlightedListItemProperty );
        return Value;
      }
      set {
        SetValue( InHighlightedListItemProperty, value );
        InvalidateVisual();
      }
    }
    
    public static readonly DependencyProperty IsInFocusedListBoxProperty;
    public Boolean IsInFocusedListBox {
      get {
        Boolean Value = (Boolean)GetValue( IsInFocusedListBoxProperty );
        return Value;
      }
      set {
        SetValue( IsInFocusedListBoxProperty, value );
        InvalidateVisual();
      }
    }

    public static readonly DependencyProperty BlockDataProperty;
    public Tuple<BlockIdentity, Review[]> BlockData {
      get {
        Tuple<BlockIdentity, Review[]> Value = (Tuple<BlockIdentity, Review[]>)GetValue( BlockDataProperty );
        return Value;
      }
      set {
        SetValue( BlockDataProperty, value );
      }
    }

    protected override void OnRender( DrawingContext drawingContext ) {
      if ( !_hasRegistered ) {
        _hasRegistered = true;
        DependencyObject Parent = null;
        var Obj = (DependencyObject)this;
        // Climbs parent by parent until it reaches the root (null) or a ucBlockHistory.
        do {
          Parent = VisualTreeHelper.GetParent( Obj );
          Obj = Parent;
        } while ( Parent != null && !( Parent is ucBlockHistory ) );
        ucBlockHistory TheBlockHistory = null;
        if ( Parent != null ) {
          TheBlockHistory = Parent as ucBlockHistory;
        }
        if ( TheBlockHistory != null ) {
          TheBlockHistory.RegisterRow( this );
        }
      }
      // BlockData defaults to null, so it has to be set before the row first renders.
      Tuple<BlockIdentity, Review[]> blockData = BlockData;
      BlockIdentity identity = blockData.Item1;
      Review[] reviews = blockData.Item2;

      // The drawn window is the 24 hours starting at TargetDate converted to UTC; measurement
      // times are compared in that frame.
      DateTime begin = TargetDate.ToUniversalTime();
      DateTime end = begin.AddDays( 1.0 );

      const byte opacity = 230;

      Double totalWidth = ActualWidth;
      // A row narrower than one pixel draws nothing, though registration above has already
      // happened.
      if ( totalWidth < 1.0 ) {
        return;
      }
      Double totalHeight = ActualHeight;

      // Maps a time to an x coordinate: with width 240, a time six hours after begin gives
      // fraction 0.25 and x = 60 + 0.5 = 60.5. The half pixel centres 1-pixel strokes on device
      // pixels. Times outside the day map below 0 or beyond the width.
      var dateToDouble = new Func<DateTime, Single>( ( DateTime date ) => {
        Double fraction = (Double)( date - begin ).Ticks / (Double)( end - begin ).Ticks;
        Single x = (Single)Math.Round( fraction * totalWidth ) + 0.5f;
        return x;
      } );
      var brushCore = new Func<Color, Byte, SolidColorBrush>( ( Color c, Byte a ) => {
        var b = new SolidColorBrush( Color.FromArgb( a, c.R, c.G, c.B ) );
        b.Freeze();
        return b;
      } );
      // Keeps the colour and scales its alpha by 0.62, so the pen alpha 230 becomes 142 after
      // truncation to a byte.
      var fadeBrush = new Func<Brush, SolidColorBrush>( ( Brush b ) => {
        Color c = ( (SolidColorBrush)b ).Color;
        var result = new SolidColorBrush( Color.FromArgb( (Byte)( c.A * 0.62 ), c.R, c.G, c.B ) );
        result.Freeze();
        return result;
      } );

      dateToDouble( DateTime.UtcNow );
      Pen greyPen = new Pen( brushCore( Color.FromRgb( 139, 139, 139 ), opacity ), 1.0 );
      Pen blackPen = new Pen( brushCore( Color.FromRgb( 68, 68, 68 ), opacity ), 1.0 );
      Pen redPen = new Pen( brushCore( Color.FromRgb( 144, 64, 64 ), opacity ), 1.0 );
      greyPen.Freeze();
      blackPen.Freeze();
      redPen.Freeze();

      foreach ( Review review in reviews ) {
        Measurement[] collection = review.Measurements;
        foreach ( Measurement measurement in collection ) {
          Single begin2 = dateToDouble( measurement.Begin );
          // An ongoing measurement has no end yet, so its bar runs to the right edge.
          Double x2 = measurement.IsOnGoing ? totalWidth : dateToDouble( measurement.End );
          Double width = x2 - begin2;
          // A zero-width bar is widened to one pixel so it stays visible; a negative width, where
          // the end precedes the begin, is skipped.
          if ( Math.Abs( width - 0.0 ) < Double.Epsilon ) {
            width = 1.0;
          }
          if ( width < 0.0 ) {
            continue;
          }
          // Grey marks acceptable performance and red marks the rest; the fill is a faded copy of
          // the outline colour.
          Pen pen = measurement.IsAcceptablePerformance ? greyPen : redPen;
          // Starting at y 0.5 with height reduced by 1 keeps the 1-pixel outline inside the row.
          drawingContext.DrawRectangle( fadeBrush( pen.Brush ), pen, new Rect( begin2, 0.5, width, totalHeight - 1.0 ) );
        }
      }

      var typeface = new Typeface( "Arial" );
      var text = new FormattedText( identity.ToString(), System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, typeface, 11.0, Brushes.DarkSlateGray );
      var topLeft = new Point( 5.0, 5.0 );
      // The label backdrop is the text's bounds widened 3 pixels on each side and shifted down 1,
      // drawn half-transparent before the text so the text sits on top.
      var bounds = text.BuildHighlightGeometry( topLeft ).Bounds;
      bounds.Inflate( 3.0, 0.0 );
      bounds.Offset( 0.0, 1.0 );
      drawingContext.DrawRoundedRectangle( brushCore( Colors.White, 127 ), null, bounds, 4.0, 4.0 );
      drawingContext.DrawText( text, new Point( 5.0, 5.0 ) );
    }
  }
}
