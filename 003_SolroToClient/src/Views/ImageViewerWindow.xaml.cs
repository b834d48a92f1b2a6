/*
 * Shows one image with zoom from 10% to 800%, changed by buttons, mouse wheel, keys or
 * double-click, and pans by dragging inside the scroll viewer Rolagem. Every zoom change goes
 * through DefinirZoom, which keeps the image point under a chosen screen point fixed. While
 * _ajustarAoAbrir is set, each resize refits the image; a manual zoom clears it and fitting sets
 * it again.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Wpf.Ui.Controls;

namespace SolroTo.Client.Views;

/// <summary>
/// Visualizador de imagens com zoom (botões de Ajustar/Tamanho Real, roda do mouse,
/// arraste e teclado).
/// </summary>
public partial class ImageViewerWindow : FluentWindow
{
    /// <summary>
    /// Each step multiplies or divides by Passo: two steps in from 100% give 125%, then about 156%.
    /// </summary>
    private const double ZoomMin = 0.1, ZoomMax = 8.0, Passo = 1.25;
    private double _zoom = 1.0;
    private bool _ajustarAoAbrir = true;
    private Point? _inicio;
    private double _hInicio, _vInicio;

    public ImageViewerWindow(ImageSource imagem, string titulo, string subtitulo)
    {
        InitializeComponent();
        this.CaberNaTela();
        Foto.Source = imagem;
        Titulo.Text = titulo;
        Subtitulo.Text = subtitulo;
        Title = titulo + " · " + subtitulo;
        Loaded += (_, _) => { Ajustar(); Focus(); };
    }

    private void DefinirZoom(double valor, Point? centro = null)
    {
        valor = Math.Clamp(valor, ZoomMin, ZoomMax);
        var pt = centro ?? new Point(Rolagem.ViewportWidth / 2, Rolagem.ViewportHeight / 2);
        // Converts the anchor to unscaled image coordinates with the old zoom, before _zoom
        // changes. Example: offset 200, anchor x 100, zoom 2 gives image x 150; at zoom 2.5 the
        // new offset is 150*2.5-100 = 275, so that point stays under the cursor.
        double pontoX = (Rolagem.HorizontalOffset + pt.X) / _zoom;
        double pontoY = (Rolagem.VerticalOffset + pt.Y) / _zoom;
        _zoom = valor;
        Escala.ScaleX = Escala.ScaleY = valor;
        ZoomTexto.Text = $"{valor:P0}";
        // Refreshes layout first so the scroll extent matches the new scale; otherwise the new
        // offsets would be clamped to the old extent.
        Rolagem.UpdateLayout();
        Rolagem.ScrollToHorizontalOffset(pontoX * valor - pt.X);
        Rolagem.ScrollToVerticalOffset(pontoY * valor - pt.Y);
    }

    private void Ajustar()
    {
        if (Foto.Source is null) return;
        // Adds a 40-pixel margin per axis. Example: an 800×600 image in a 1004×504 viewport gives
        // min(1000/840, 500/640) = 0.78, about 78%. The 100 floor keeps the ratio positive while
        // the viewer still has no size.
        double largura = Foto.Source.Width + 40, altura = Foto.Source.Height + 40;
        double area = Math.Max(100, Rolagem.ActualWidth - 4);
        double areaH = Math.Max(100, Rolagem.ActualHeight - 4);
        DefinirZoom(Math.Min(area / largura, areaH / altura));
        _ajustarAoAbrir = true;
    }

    private void Aumentar(object sender, RoutedEventArgs e) { _ajustarAoAbrir = false; DefinirZoom(_zoom * Passo); }
    private void Diminuir(object sender, RoutedEventArgs e) { _ajustarAoAbrir = false; DefinirZoom(_zoom / Passo); }
    private void AjustarClick(object sender, RoutedEventArgs e) => Ajustar();
    private void TamanhoReal(object sender, RoutedEventArgs e) { _ajustarAoAbrir = false; DefinirZoom(1.0); }

    private void AoRedimensionar(object sender, SizeChangedEventArgs e)
    {
        if (_ajustarAoAbrir) Ajustar();
    }

    private void Roda(object sender, MouseWheelEventArgs e)
    {
        _ajustarAoAbrir = false;
        DefinirZoom(e.Delta > 0 ? _zoom * Passo : _zoom / Passo, e.GetPosition(Rolagem));
        e.Handled = true;
    }

    private void InicioArraste(object sender, MouseButtonEventArgs e)
    {
        // A double-click refits the image instead of starting a drag.
        if (e.ClickCount == 2)
        {
            Ajustar();
            e.Handled = true;
            return;
        }
        _inicio = e.GetPosition(Rolagem);
        _hInicio = Rolagem.HorizontalOffset;
        _vInicio = Rolagem.VerticalOffset;
        Rolagem.CaptureMouse();
    }

    private void Arrastando(object sender, MouseEventArgs e)
    {
        // Panning only happens while a drag started here and the left button is still held.
        if (_inicio is not { } inicio || e.LeftButton != MouseButtonState.Pressed) return;
        var atual = e.GetPosition(Rolagem);
        // Content follows the pointer: moving 30 pixels right lowers the horizontal offset by 30
        // from its value at drag start.
        Rolagem.ScrollToHorizontalOffset(_hInicio - (atual.X - inicio.X));
        Rolagem.ScrollToVerticalOffset(_vInicio - (atual.Y - inicio.Y));
    }
    private void FimArraste(object sender, MouseButtonEventArgs e) { _inicio = null; Rolagem.ReleaseMouseCapture(); }

    private void Teclas(object sender, KeyEventArgs e)
    {
        bool controle = Keyboard.Modifiers.HasFlag(ModifierKeys.Control);
        switch (e.Key)
        {
            case Key.Escape: Close(); break;
            // Numpad plus and minus zoom on their own, while the main-keyboard keys need Ctrl. 0
            // fits, 1 shows actual size and Esc closes; other keys stay unhandled.
            case Key.Add or Key.OemPlus when controle || e.Key == Key.Add: Aumentar(this, e); break;
            case Key.Subtract or Key.OemMinus when controle || e.Key == Key.Subtract: Diminuir(this, e); break;
            case Key.D0 or Key.NumPad0: Ajustar(); break;
            case Key.D1 or Key.NumPad1: TamanhoReal(this, e); break;
            default: return;
        }
        e.Handled = true;
    }
}
