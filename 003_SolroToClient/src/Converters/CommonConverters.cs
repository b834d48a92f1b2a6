/*
 * WPF value converters for bindings, turning flags, null or empty values and ticket statuses into
 * visibility, a negated flag, display text, a brush, an info-bar severity and a horizontal
 * alignment. Each converter keeps no state. All but InverseBoolConverter throw on ConvertBack, so
 * they fit one-way bindings only.
 */
using System.Globalization; using System.Windows; using System.Windows.Data; using System.Windows.Media; using SolroTo.Core.Models; using Wpf.Ui.Controls;
namespace SolroTo.Client.Converters;
/// <summary>
/// Only a boxed true collapses; false, null or any non-bool value stays visible.
/// </summary>
public sealed class InverseBoolToVisibilityConverter:IValueConverter{public object Convert(object v,Type t,object p,CultureInfo c)=>v is true?Visibility.Collapsed:Visibility.Visible;public object ConvertBack(object v,Type t,object p,CultureInfo c)=>throw new NotSupportedException();}
/// <summary>
/// Null or non-bool input counts as false, so it gives true in either direction.
/// </summary>
public sealed class InverseBoolConverter:IValueConverter{public object Convert(object v,Type t,object p,CultureInfo c)=>!(v is true);public object ConvertBack(object v,Type t,object p,CultureInfo c)=>!(v is true);}
/// <summary>
/// An empty string is treated like null; whitespace, false, zero and every other value stay
/// visible.
/// </summary>
public sealed class NullToVisibilityConverter:IValueConverter{public object Convert(object v,Type t,object p,CultureInfo c)=>v is null or string{Length:0}?Visibility.Collapsed:Visibility.Visible;public object ConvertBack(object v,Type t,object p,CultureInfo c)=>throw new NotSupportedException();}
/// <summary>
/// Enum values not listed here and non-status input give an empty string, not null.
/// </summary>
public sealed class TicketStatusToTextConverter:IValueConverter{public object Convert(object v,Type t,object p,CultureInfo c)=>v is TicketStatus s?s switch{TicketStatus.Pending=>"Aguardando",TicketStatus.InProgress=>"Em atendimento",TicketStatus.Resolved=>"Resolvido",TicketStatus.Archived=>"Arquivado",_=>""}:"";public object ConvertBack(object v,Type t,object p,CultureInfo c)=>throw new NotSupportedException();}
/// <summary>
/// Brushes are built once and frozen so a single instance can be shared across bindings and
/// threads; anything unmatched, null included, gets the archived brush.
/// </summary>
public sealed class TicketStatusToBrushConverter:IValueConverter{static readonly Brush Pending=Frozen(245,166,35),Progress=Frozen(59,130,246),Resolved=Frozen(34,197,94),Archived=Frozen(128,128,128);public object Convert(object v,Type t,object p,CultureInfo c)=>v is TicketStatus s?s switch{TicketStatus.Pending=>Pending,TicketStatus.InProgress=>Progress,TicketStatus.Resolved=>Resolved,_=>Archived}:Archived;public object ConvertBack(object v,Type t,object p,CultureInfo c)=>throw new NotSupportedException();static Brush Frozen(byte r,byte g,byte b){var x=new SolidColorBrush(Color.FromRgb(r,g,b));x.Freeze();return x;}}
/// <summary>
/// Non-bool input counts as false and gives Informational.
/// </summary>
public sealed class BoolToSeverityConverter:IValueConverter{public object Convert(object v,Type t,object p,CultureInfo c)=>v is true?InfoBarSeverity.Success:InfoBarSeverity.Informational;public object ConvertBack(object v,Type t,object p,CultureInfo c)=>throw new NotSupportedException();}
/// <summary>
/// True aligns left; false, null or anything else aligns right.
/// </summary>
public sealed class MessageAlignmentConverter:IValueConverter{public object Convert(object v,Type t,object p,CultureInfo c)=>v is true?HorizontalAlignment.Left:HorizontalAlignment.Right;public object ConvertBack(object v,Type t,object p,CultureInfo c)=>throw new NotSupportedException();}
