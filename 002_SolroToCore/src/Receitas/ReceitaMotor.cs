/*
 * Finds tabular maps in a byte buffer and uses them to build and apply conversion recipes. A map
 * has a little-endian 16-bit header nx, ny, then two strictly ascending axes, then nx*ny 16-bit
 * cells. Extrair reads the maps of an ORI buffer, looks up the same offsets in an equal-length MOD
 * buffer, and records per-cell ratios above 1 plus optional per-map caps. Aplicar finds each
 * recipe map in a new file, first by an identical grid and then by a similar grid whose ratios are
 * resampled bilinearly, and raises cells without lowering them below the ratio result. Output is
 * returned only when coverage reaches MinCobertura.
 */
using System.Buffers.Binary;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SolroTo.Core.Receitas;

/// Receitas de conversão MAP tabular ↔ MAP tabular (onde o lookup real é tabular).
public static class ReceitaMotor
{
    /// <summary>
    /// Addr is the header offset, Data is the first cell's offset, and End is one byte past the
    /// last cell.
    /// </summary>
    public sealed record Mapa(int Addr, int Nx, int Ny, int[] Xs, int[] Ys, int Data, int End);

    /// <summary>
    /// MapaEm rejects any header whose nx or ny falls outside 2..MaxDim.
    /// </summary>
    public const int MaxDim = 40;

    /// Cobertura mínima para aplicar (um arquivo muito diferente recusa).
    public const double MinCobertura = 0.90;

    /// <summary>
    /// Callers check bounds before reading, because AsSpan throws when fewer than two bytes remain.
    /// </summary>
    static int U16(byte[] b, int a) => BinaryPrimitives.ReadUInt16LittleEndian(b.AsSpan(a, 2));

    static bool Mono(int[] v)
    {
        // The check is strict, so a repeated axis value such as [10,20,20] fails.
        for (int k = 0; k < v.Length - 1; k++) if (!(v[k] < v[k + 1])) return false;
        return true;
    }

    /// Mapa tabular com cabeçalho (nx, ny, eixos, dados) começando em addr.
    public static Mapa? MapaEm(byte[] b, int a)
    {
        // Four bytes are needed for nx and ny.
        if (a < 0 || a + 4 > b.Length) return null;
        int nx = U16(b, a), ny = U16(b, a + 2);
        if (nx < 2 || nx > MaxDim || ny < 2 || ny > MaxDim) return null;
        // For example, nx=3 and ny=2 give 4 + 2*(3+2+6) = 26 bytes, so end = a+26.
        int end = a + 4 + 2 * (nx + ny + nx * ny);
        if (end > b.Length) return null;
        var xs = new int[nx];
        for (int i = 0; i < nx; i++) xs[i] = U16(b, a + 4 + 2 * i);
        if (!Mono(xs)) return null;
        var ys = new int[ny];
        for (int i = 0; i < ny; i++) ys[i] = U16(b, a + 4 + 2 * nx + 2 * i);
        if (!Mono(ys)) return null;
        // The cells start right after the header and both axes.
        return new Mapa(a, nx, ny, xs, ys, a + 4 + 2 * (nx + ny), end);
    }

    /// Todos os mapas tabulares do arquivo (a busca continua após o fim de cada mapa encontrado).
    public static List<Mapa> TodosMapas(byte[] b)
    {
        var mapas = new List<Mapa>();
        int a = 0;
        // The offset starts at 0 and only ever grows by even amounts, so headers at odd offsets
        // are never tried.
        while (a < b.Length - 8)
        {
            var mp = MapaEm(b, a);
            // At least six cells are required, so a 2x2 header is ignored but 2x3 is accepted.
            if (mp != null && mp.Nx * mp.Ny >= 6)
            {
                mapas.Add(mp);
                // Jumping past the map keeps its axes and cells from being parsed again as
                // headers.
                a = mp.End;
            }
            else a += 2;
        }
        return mapas;
    }

    static int[] Valores(byte[] b, Mapa m)
    {
        var v = new int[m.Nx * m.Ny];
        for (int i = 0; i < v.Length; i++) v[i] = U16(b, m.Data + 2 * i);
        return v;
    }

    /// Mapas com sinal ficam de fora da extração e da aplicação.
    static bool ComSinal(int[] v) => v.Max() >= 0x8000 && v.Min() < 5000;

    /// <summary>
    /// Rounds to five decimals through invariant text, so 1.000004 becomes exactly 1.0 and the
    /// later comparisons with 1.0 treat it as unchanged.
    /// </summary>
    static double Arred5(double x) =>
        double.Parse(x.ToString("F5", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);

    /// Receita = mapas cuja proporção ORI→MOD não é constante 1. Como estes mapas
    /// são tabulares com lookup tabular no firmware, a proporção E o fator no tempo
    /// de engrenado são os mesmos. `limites` guarda o máximo seguro por mapa.
    public static Receita Extrair(
        byte[] ori, byte[] mod, string nome,
        IReadOnlyDictionary<int, int>? limites = null,
        string origemOri = "", string origemMod = "")
    {
        // Both buffers are read at offsets taken from ORI, so their lengths must match.
        if (ori.Length != mod.Length) throw new ArgumentException("ORI e MOD com tamanhos diferentes.");

        var proporcao = new List<ReceitaMapa>();
        foreach (var m in TodosMapas(ori))
        {
            var o = Valores(ori, m);
            var d = Valores(mod, m);
            // Identical maps are skipped, and so are maps ComSinal flags (max ≥ 0x8000 with min <
            // 5000).
            if (o.SequenceEqual(d) || ComSinal(o)) continue;
            var prop = new double[o.Length];
            bool difere = false;
            for (int i = 0; i < o.Length; i++)
            {
                var (a, c) = (o[i], d[i]);
                // Only increases get a ratio, for example 1000→1250 gives 1.25. Decreases, zero
                // ORI cells and values of 65000 or more stay at 1.0.
                prop[i] = (a != 0 && c > a && c < 65000 && a < 65000) ? Arred5((double)c / a) : 1.0;
                difere |= prop[i] != 1.0;
            }
            // A map whose only changes were decreases or excluded cells ends up all 1.0 and is
            // dropped.
            if (!difere) continue;
            proporcao.Add(new ReceitaMapa
            {
                Addr = m.Addr.ToString("X6"), Nx = m.Nx, Ny = m.Ny,
                Xs = m.Xs, Ys = m.Ys,
                MaxOri = o.Max(), MaxMod = d.Where(v => v < 65000).DefaultIfEmpty(0).Max(),
                Proporcao = prop,
            });
        }

        // Each cap is keyed by header address, which must parse as a map in ORI, otherwise the
        // call throws.
        foreach (var (addr, teto) in limites ?? new Dictionary<int, int>())
        {
            var mp = MapaEm(ori, addr) ?? throw new ArgumentException($"Não há mapa com cabeçalho em {addr:X6}.");
            var r = proporcao.FirstOrDefault(x => x.Endereco == addr);
            // A capped map with no ratios is added with all ratios 1.0, so only its cap takes
            // effect.
            if (r == null)
            {
                int ori0 = Valores(ori, mp).Max();
                r = new ReceitaMapa
                {
                    Addr = mp.Addr.ToString("X6"), Nx = mp.Nx, Ny = mp.Ny, Xs = mp.Xs, Ys = mp.Ys,
                    MaxOri = ori0, MaxMod = ori0,
                    Proporcao = Enumerable.Repeat(1.0, mp.Nx * mp.Ny).ToArray(),
                };
                proporcao.Add(r);
            }
            r.LimiteMax = teto;
        }
        return new Receita { Nome = nome, OrigemOri = origemOri, OrigemMod = origemMod,
                             TamanhoArquivo = ori.Length, Mapas = proporcao };
    }

    // ---- aplicação ----

    static double Interp(int[] eixo, int v)
    {
        // Returns a fractional index clamped to the axis ends. For example, axis [0,100,200] with
        // v=150 gives 1.5.
        if (v <= eixo[0]) return 0;
        if (v >= eixo[^1]) return eixo.Length - 1;
        for (int i = 0; i < eixo.Length - 1; i++)
            if (eixo[i] <= v && v <= eixo[i + 1])
                return i + (double)(v - eixo[i]) / (eixo[i + 1] - eixo[i]);
        return eixo.Length - 1;
    }

    /// <summary>
    /// Ratios are stored x-major (index ix*Ny+iy). The output keeps that order for the target axes.
    /// </summary>
    static double[] Reamostrar(ReceitaMapa r, int[] xs, int[] ys)
    {
        double P(int ix, int iy) => r.Proporcao[ix * r.Ny + iy];
        var outv = new double[xs.Length * ys.Length];
        int k = 0;
        foreach (var x in xs)
        {
            double fx = Interp(r.Xs, x);
            // Clamping x1 handles the upper edge: there fx=Nx-1 and tx=0, so the missing neighbour
            // gets no weight.
            int x0 = (int)fx, x1 = Math.Min(x0 + 1, r.Nx - 1);
            double tx = fx - x0;
            foreach (var y in ys)
            {
                double fy = Interp(r.Ys, y);
                int y0 = (int)fy, y1 = Math.Min(y0 + 1, r.Ny - 1);
                double ty = fy - y0;
                double v = P(x0, y0) * (1 - tx) * (1 - ty) + P(x1, y0) * tx * (1 - ty) +
                           P(x0, y1) * (1 - tx) * ty + P(x1, y1) * tx * ty;
                outv[k++] = Arred5(v);
            }
        }
        return outv;
    }

    /// <summary>
    /// The tolerance is relative to the larger magnitude. For example, 1000 vs 1150 passes at 0.2
    /// because 150 ≤ 230.
    /// </summary>
    static bool Perto(int a, int b, double tol) => Math.Abs(a - b) <= tol * Math.Max(Math.Max(Math.Abs(a), Math.Abs(b)), 1);

    /// <summary>
    /// Only the grid size and the axis end points are compared, not the interior axis values.
    /// </summary>
    static bool Parecido(ReceitaMapa r, Mapa mp)
    {
        if (mp.Nx != r.Nx || mp.Ny != r.Ny) return false;
        if (!Perto(r.Xs[0], mp.Xs[0], 0.2) || !Perto(r.Xs[^1], mp.Xs[^1], 0.2)) return false;
        if (!Perto(r.Ys[0], mp.Ys[0], 0.2) || !Perto(r.Ys[^1], mp.Ys[^1], 0.2)) return false;
        return true;
    }

    /// <summary>
    /// The key holds every axis value, so an equal key means an identical grid.
    /// </summary>
    static string Forma(int nx, int ny, int[] xs, int[] ys) =>
        $"{nx}x{ny}|{string.Join(',', xs)}|{string.Join(',', ys)}";

    /// Aplica uma receita (receita importada) a um arquivo ORI. Mapas ausentes são
    /// pulados e listados; existentes recebem os fatores na ordem das células
    /// (reamostragem bilinear se a grade for diferente).
    public static ReceitaResultado Aplicar(Receita rec, byte[] ori)
    {
        // Writes go to a copy, and ori is only read.
        var outb = (byte[])ori.Clone();
        var mapasOri = TodosMapas(ori);

        // Índices para não varrer o arquivo inteiro (várias centenas de milhares de
        // posições candidatas) uma vez por mapa da receita.
        var porForma = mapasOri.GroupBy(m => Forma(m.Nx, m.Ny, m.Xs, m.Ys))
                               .ToDictionary(g => g.Key, g => g.ToList());
        // For recipe maps with exactly one identical-grid candidate, takes the offsets between the
        // file and the recipe and picks the element at Count/2 of the sorted list. For example,
        // [-16,0,32,40] gives 32. The result is null when no such map exists.
        var mediana = rec.Mapas
            .Select(r => (r, cands: porForma.GetValueOrDefault(Forma(r.Nx, r.Ny, r.Xs, r.Ys)) ?? new List<Mapa>()))
            .Where(x => x.cands.Count == 1).Select(x => x.cands[0].Addr - x.r.Endereco)
            .OrderBy(d => d).ToList() is var deltas && deltas.Count > 0 ? deltas[deltas.Count / 2] : (int?)null;
        // Candidates are sorted by distance from Endereco plus the median. Without a median they
        // keep file order.
        IEnumerable<Mapa> Ordenar(ReceitaMapa r, IEnumerable<Mapa> cands) => mediana is int md
            ? cands.OrderBy(mp => Math.Abs(mp.Addr - (r.Endereco + md)))
            : cands;

        // Each target map is claimed at most once across the recipe.
        var usados = new HashSet<int>();
        var log = new List<string>();
        var alt = new List<FaixaAlterada>();
        int aplicados = 0, nAusente = 0, celulas = 0, pulados = 0;

        foreach (var r in rec.Mapas)
        {
            var cands = Ordenar(r, porForma.GetValueOrDefault(Forma(r.Nx, r.Ny, r.Xs, r.Ys)) ?? new List<Mapa>())
                            .Where(mp => !usados.Contains(mp.Addr)).ToList();
            bool reamostrado = false;
            if (cands.Count == 0)
            {
                // The fallback needs a median and a target within 65536 bytes of the expected
                // spot. Without a median it finds nothing.
                cands = Ordenar(r, mapasOri.Where(mp => !usados.Contains(mp.Addr) && Parecido(r, mp) &&
                                                        mediana is int mdd && Math.Abs(mp.Addr - r.Endereco - mdd) <= 65536)).ToList();
                reamostrado = true;
            }
            if (cands.Count == 0)
            {
                nAusente++;
                log.Add($"FALTA  {r.Addr} {r.Nx}x{r.Ny}  (mapa não encontrado)");
                continue;
            }
            var alvo = cands[0];
            // The target is claimed before the sign check, so a skipped signed map stays consumed.
            usados.Add(alvo.Addr);
            var ovals = Valores(ori, alvo);
            if (ComSinal(ovals)) { pulados++; log.Add($"PULADO {r.Addr} -> {alvo.Addr:X6}: valores com sinal neste arquivo"); continue; }

            var prop = reamostrado ? Reamostrar(r, alvo.Xs, alvo.Ys) : r.Proporcao;
            // The target's own maximum is scaled by the recipe's growth. For example, a max of
            // 2000 with MaxOri 1000 and MaxMod 1300 gives 2600. MaxOri 0 gives 65000.
            int teto = r.MaxOri != 0 ? (int)(ovals.Max() * ((double)r.MaxMod / r.MaxOri)) : 65000;
            var mv = new int[ovals.Length];
            int muda = 0;
            double ganho = 0; bool temGanho = false;
            for (int i = 0; i < ovals.Length; i++)
            {
                int o = ovals[i], m = o;
                // Only ratios above 1 change a cell. The product is rounded half to even and
                // limited by both teto and 65000.
                if (prop[i] > 1.0 && o > 0 && o < 65000)
                    m = Math.Min(Math.Min(teto, 65000), (int)Math.Round(o * prop[i], MidpointRounding.ToEven));
                // At this point the cell never ends up below its original value.
                m = Math.Max(o, m);
                // The cap is applied last, so it can bring a cell below its original value.
                if (r.LimiteMax is int _lim) m = Math.Min(m, _lim);
                mv[i] = m;
                if (m != o) muda++;
                // Tracks the largest percentage rise over nonzero cells. For example, 1000→1250
                // gives 25.
                if (o != 0) { var g = (m - o) / (double)o * 100; if (!temGanho || g > ganho) { ganho = g; temGanho = true; } }
            }
            // Every cell is written back, including unchanged ones.
            for (int i = 0; i < mv.Length; i++) BinaryPrimitives.WriteUInt16LittleEndian(outb.AsSpan(alvo.Data + 2 * i, 2), (ushort)mv[i]);
            // A byte range is recorded only when at least one cell changed.
            if (muda > 0) alt.Add(new FaixaAlterada(alvo.Data, 2 * mv.Length));
            else ganho = 0;
            aplicados++; celulas += muda;
            log.Add(string.Create(CultureInfo.InvariantCulture,
                $"{(reamostrado ? "APROX " : "OK    ")} {r.Addr} -> {alvo.Addr:X6} {r.Nx}x{r.Ny}  células={muda}  ganho máx={ganho:+0.0;-0.0}%"));
        }

        // Signed maps that were skipped leave the denominator, while maps that were not found
        // still count against coverage.
        int aplicaveis = rec.Mapas.Count - pulados;
        // For example, 19 applied out of 20 gives 0.95, which passes the 0.90 minimum.
        double cobertura = aplicaveis > 0 ? (double)aplicados / aplicaveis : 0.0;
        bool sucesso = cobertura >= MinCobertura;
        var resumo = sucesso
            ? $"Mapas aplicados: {aplicados} de {rec.Mapas.Count}   não encontrados: {nAusente}   células alteradas: {celulas}"
            : string.Create(CultureInfo.InvariantCulture,
                $"RECUSADO: só {aplicados} de {aplicaveis} mapas aplicáveis da receita existem neste arquivo ({cobertura:P0}, mínimo {MinCobertura:P0}). Nenhum arquivo foi gerado.");
        // On refusal no bytes and no ranges are returned, but the log is still returned.
        return new ReceitaResultado(sucesso, sucesso ? outb : null, aplicados, aplicaveis, rec.Mapas.Count, nAusente, celulas, cobertura,
                                    sucesso ? alt : (IReadOnlyList<FaixaAlterada>)Array.Empty<FaixaAlterada>(), log, resumo);
    }

}
