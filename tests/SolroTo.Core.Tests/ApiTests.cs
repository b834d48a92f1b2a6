/*
 * Exercises the Core API clients against FakeServer, which replays queued JSON or byte responses
 * and records each request's path, body and Authorization header. The tests pin down the wire
 * format: escaped path segments, camel-case JSON bodies, enums sent as names and multipart
 * uploads. They also pin how error statuses map to typed exceptions. Replies are consumed one per
 * request, so the order of the queued replies must match the order of the calls.
 */
using System.Net;
using SolroTo.Core.Analise;
using SolroTo.Core.Api;
using SolroTo.Core.Models;

namespace SolroTo.Core.Tests;

public class ApiTests
{
    /// <summary>
    /// Shared user JSON; a total daily quota of 5 with 1 used gives a RemainingQuota of 4 in the
    /// login test.
    /// </summary>
    private const string User =
        """{"name":"Ana","plan":"Pro","expiresAt":"2030-01-01T00:00:00Z","usedDailyQuota":1,"totalDailyQuota":5,"hasTuningAccess":true}""";

    [Fact]
    public async Task Login_keeps_the_token_only_on_success_and_logout_clears_it()
    {
        // Four replies, used in order: a failed login, a successful login, then two GetMe calls.
        var server = new FakeServer()
            .Json("""{"success":false,"message":"Licença vencida","token":"X","user":null}""")
            .Json($$"""{"success":true,"message":"ok","token":"T1","user":{{User}}}""")
            .Json(User)
            .Json(User);
        var api = server.Client();
        var account = new AccountApi(api);

        var failed = await account.LoginAsync("KEY-1", "M-1", "1.2.0");
        Assert.False(failed.Success);
        // A failed login leaves Token null even though its reply carries a token.
        Assert.Null(api.Token);
        var ok = await account.LoginAsync("KEY-1", "M-1", "1.2.0");
        Assert.Equal("Ana", ok.User!.Name);
        Assert.Equal(4, (await account.GetMeAsync()).RemainingQuota);
        account.Logout();
        await account.GetMeAsync();

        Assert.Equal("/api/auth/login", server.Requests[0].Path);
        Assert.Equal("""{"licenseKey":"KEY-1","machineId":"M-1","clientVersion":"1.2.0"}""", server.Requests[0].Body);
        // Only the GetMe call made before Logout carries the T1 bearer token; request 3, made
        // after Logout, has none.
        Assert.Equal("Bearer T1", server.Requests[2].Authorization);
        Assert.Null(server.Requests[3].Authorization);
    }

    [Fact]
    public async Task Unauthorized_raises_SessionExpired_and_throws()
    {
        // A 401 reply both fires SessionExpired and throws, with the server's message as the
        // exception message.
        var server = new FakeServer().Json("""{"message":"Sessão encerrada"}""", HttpStatusCode.Unauthorized);
        var api = server.Client();
        var raised = false;
        api.SessionExpired += (_, _) => raised = true;

        var ex = await Assert.ThrowsAsync<SessionExpiredException>(() => new AccountApi(api).GetMeAsync());
        Assert.True(raised);
        Assert.Equal("Sessão encerrada", ex.Message);
    }

    [Fact]
    public async Task Error_statuses_become_typed_exceptions()
    {
        // A 402 with a detail, a 402 with an empty body, a 429 and a 500, consumed in that order
        // by the four calls below.
        var server = new FakeServer()
            .Json("""{"message":"Compre a opção","detail":"Stage2"}""", HttpStatusCode.PaymentRequired)
            .Json("", HttpStatusCode.PaymentRequired)
            .Json("""{"message":"Sem cota"}""", HttpStatusCode.TooManyRequests)
            .Json("""{"message":"Falhou"}""", HttpStatusCode.InternalServerError);
        var tuning = new TuningApi(server.Client());

        var paid = await Assert.ThrowsAsync<PaidOptionNotPurchasedException>(() => tuning.BuildFileAsync("s", ["Stage2"]));
        Assert.Equal(("Compre a opção", "Stage2"), (paid.Message, paid.OptionName));
        var bare = await Assert.ThrowsAsync<PaidOptionNotPurchasedException>(() => tuning.BuildFileAsync("s", ["Stage2"]));
        // With no body to read, the option name falls back to "?".
        Assert.Equal("?", bare.OptionName);
        await Assert.ThrowsAsync<QuotaExceededException>(() => tuning.GetEcuListAsync());
        // The 500 gives exactly ApiException, since Assert.ThrowsAsync does not accept subclasses,
        // and the exception carries both the status and the message.
        var other = await Assert.ThrowsAsync<ApiException>(() => tuning.GetEcuListAsync());
        Assert.Equal((HttpStatusCode.InternalServerError, "Falhou"), (other.Status, other.Message));
    }

    [Fact]
    public async Task Tuning_sends_the_file_as_multipart_and_builds_raw_bytes()
    {
        // The session reply has no match field, yet Match is asserted as "Exata"; the second reply
        // is the raw bytes of the build.
        var server = new FakeServer()
            .Json("""
                {"sessionId":"s 1","expiresAt":"2030-01-01T00:00:00Z",
                 "ecu":{"id":"edc17","manufacturer":"VW","model":"Amarok","engine":"2.0","ecuModel":"EDC17C64","year":"2015","fileSize":4},
                 "options":[{"name":"Stage1","description":"+cv","price":0,"purchased":false,"available":true}],
                 "quotaConsumed":true}
                """)
            .Bytes([9, 8, 7]);
        var tuning = new TuningApi(server.Client());

        // CreateSessionAsync sends the bytes as a multipart part named file, with the given
        // filename.
        var session = await tuning.CreateSessionAsync([1, 2, 3, 4], "ecu.bin");
        var built = await tuning.BuildFileAsync(session.SessionId, ["Stage1"]);

        Assert.Equal(("Exata", "Stage1"), (session.Match, session.Options[0].Name));
        Assert.Equal("/api/tuning/sessions", server.Requests[0].Path);
        Assert.Contains("name=file", server.Requests[0].Body);
        Assert.Contains("filename=ecu.bin", server.Requests[0].Body);
        // The session id "s 1" is escaped to s%201 as a single path segment.
        Assert.Equal("/api/tuning/sessions/s%201/build", server.Requests[1].Path);
        Assert.Equal("""{"options":["Stage1"]}""", server.Requests[1].Body);
        Assert.Equal([9, 8, 7], built);
    }

    [Fact]
    public async Task Support_lists_opens_and_replies()
    {
        const string ticket = """{"id":"t1","subject":"Ajuda","type":"EcuRequest","status":"InProgress","messages":[{"author":"Equipe","fromStaff":true,"text":"Oi","sentAt":"2030-01-01T00:00:00Z"}]}""";
        // The ticket list comes first, then the same ticket reply serves both create and reply.
        var server = new FakeServer()
            .Json("""[{"id":"t1","subject":"Ajuda","type":"General","status":"Pending","updatedAt":"2030-01-01T00:00:00Z","unreadCount":2}]""")
            .Json(ticket)
            .Json(ticket);
        var support = new SupportApi(server.Client());

        var list = await support.ListTicketsAsync();
        var created = await support.CreateTicketAsync(new NewTicketRequest("Ajuda", TicketType.EcuRequest, "Minha ECU"));
        // The id "t/1" is escaped as one segment, t%2F1, rather than split into two path parts.
        await support.ReplyAsync("t/1", "Obrigado");

        Assert.Equal((TicketStatus.Pending, 2), (list[0].Status, list[0].UnreadCount));
        Assert.True(created.Messages[0].FromStaff);
        // TicketType goes out as its name, "EcuRequest", in the create body.
        Assert.Equal("""{"subject":"Ajuda","type":"EcuRequest","message":"Minha ECU"}""", server.Requests[1].Body);
        Assert.Equal("/api/support/tickets/t%2F1/reply", server.Requests[2].Path);
        Assert.Equal("""{"message":"Obrigado"}""", server.Requests[2].Body);
    }

    [Fact]
    public async Task Payments_send_enum_names_as_strings()
    {
        var server = new FakeServer()
            .Json("""{"token":"tok"}""")
            .Json("""{"paymentId":"p1","status":"Pending","amount":99.9,"pixPayload":"000201","message":"Aguardando"}""")
            .Json("""{"paymentId":"p1","status":"Paid","amount":99.9,"pixPayload":"","message":"Pago"}""");
        var payments = new PaymentApi(server.Client());

        // Tokenizing posts to /gateway/tokenize rather than to a path under /api.
        var token = await payments.TokenizeCardAsync(new CardData("ANA", "4111", 7, 2029, "123"));
        var created = await payments.CreateAsync(new PaymentRequest("build", PaymentMethod.Pix, "52998224725", SessionId: "s1"));
        var status = await payments.GetStatusAsync("p1");

        Assert.Equal("tok", token);
        Assert.Equal("/gateway/tokenize", server.Requests[0].Path);
        Assert.Contains("\"method\":\"Pix\"", server.Requests[1].Body);
        Assert.Equal((PaymentStatus.Pending, PaymentStatus.Paid), (created.Status, status.Status));
        Assert.Equal("/api/payments/p1", server.Requests[2].Path);
    }

    [Fact]
    public async Task Updates_read_the_manifest_and_report_download_progress_to_the_end()
    {
        // The 200,000-byte package must yield more than one progress report, and the last one must
        // be exactly 1.0.
        var server = new FakeServer()
            .Json("""{"version":"2.0.0","packageUrl":"files/pkg.zip","sha256":"AB","signature":"c2ln","releaseNotes":"Novo"}""")
            .Bytes(new byte[200_000]);
        var updates = new UpdateApi(server.Client());
        // Recorder keeps the reported values in order, so both their count and the last value can
        // be checked.
        var progress = new Recorder<double>();

        var manifest = await updates.GetLatestAsync();
        var package = await updates.DownloadPackageAsync(manifest.PackageUrl, progress);

        Assert.Equal("/api/updates/latest", server.Requests[0].Path);
        // The manifest's relative packageUrl "files/pkg.zip" is requested at /files/pkg.zip, from
        // the server root and not under /api/updates.
        Assert.Equal("/files/pkg.zip", server.Requests[1].Path);
        Assert.Equal(200_000, package.Length);
        Assert.True(progress.Values.Count > 1);
        Assert.Equal(1.0, progress.Values[^1]);
    }

    [Fact]
    public async Task Pinouts_escape_the_id_and_the_image_name_separately()
    {
        var server = new FakeServer().Bytes([1]);

        await new PinoutApi(server.Client()).GetImageAsync("me 7.5", "fotos/a.png");

        // The space becomes %20 and the slash in the image name becomes %2F, so each value stays
        // one segment.
        Assert.Equal("/api/pinouts/me%207.5/imagens/fotos%2Fa.png", server.Requests[0].Path);
    }

    [Fact]
    public async Task Analise_posts_the_pasted_text_and_requests()
    {
        const string campo = """{"valor":"EDC17","origem":"colado"}""";
        // Every ficha field uses the same campo value; only atendemos and the request paths and
        // bodies are checked.
        var ficha = $$"""
            {"atendemos":true,"ecuId":"edc17","fabricante":{{campo}},"familia":{{campo}},"hardware":{{campo}},"software":{{campo}},
             "marca":{{campo}},"modelo":{{campo}},"motor":{{campo}},"ano":{{campo}},"combustivel":{{campo}},
             "opcoes":[],"pinoutId":null,"temFoto":false,"fontes":[],"avisos":[]}
            """;
        var server = new FakeServer()
            .Json($$"""{"dados":{"ecus":["EDC17"],"hardwares":[],"softwares":[],"pecasVag":[],"vin":null,"vinMarca":null,"vinAno":null},"ficha":{{ficha}}}""")
            .Json("""{"id":"r1","criada":"2030-01-01T00:00:00Z","status":"Novo","ecu":"EDC17","motivo":"","nomeArquivo":"a.bin","tamanhoArquivo":0}""")
            .Bytes([5]);
        var analise = new AnaliseApi(server.Client());

        var resposta = await analise.AnalisarAsync("EDC17");
        // The ficha returned by the analysis is passed back unchanged in the request.
        await analise.SolicitarAsync(new NovaSolicitacao("EDC17", "a@b.com", null, resposta.Ficha));
        await analise.FotoAsync("10SW 1");

        Assert.True(resposta.Ficha.Atendemos);
        // AnalisarAsync posts the pasted text in a texto property.
        Assert.Equal("""{"texto":"EDC17"}""", server.Requests[0].Body);
        Assert.Equal("/api/arquivos/solicitacoes", server.Requests[1].Path);
        Assert.Contains("\"email\":\"a@b.com\"", server.Requests[1].Body);
        // FotoAsync escapes "10SW 1" into a single segment under /api/ecu/fotos.
        Assert.Equal("/api/ecu/fotos/10SW%201", server.Requests[2].Path);
    }
}
