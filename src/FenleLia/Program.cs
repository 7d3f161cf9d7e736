using Microsoft.UI.Xaml;
using Microsoft.Win32;
using System.Diagnostics;
using FenleLia.Tunel;

namespace FenleLia;

public static class Program
{
    private static string _arquivoDaProva = "prova.txt";

    /// <summary>Liga a consola deste processo à da janela que o lançou (ATTACH_PARENT = -1).</summary>
    [System.Runtime.InteropServices.DllImport("kernel32.dll")]
    private static extern bool AttachConsole(uint idDoProcesso);

    [STAThread]
    public static void Main(string[] args)
    {
        // Only sets a flag and does not return. "/bandeja" therefore falls through every other
        // check and reaches the normal UI start.
        if (args.Length >= 1 && args[0] == "/bandeja")
        {
            // Abriu na bandeja: não mostra a janela.
            App.ComecouNaBandeja = true;
        }

        if (args.Length >= 1 && args[0] == "/prova-notificacao")
        {
            ProvarNotificacao();
            return;
        }

        // Instala ou remove o serviço do Windows.
        if (args.Length >= 1 && (args[0] == "/instalar-servico" || args[0] == "/remover-servico"))
        {
            AnexarConsole();
            var instalar = args[0] == "/instalar-servico";
            try
            {
                if (instalar) Gestor.Instalar(); else Gestor.Desinstalar();
                Console.WriteLine(instalar ? "servico instalado e iniciado" : "servico removido");
            }
            catch (Exception erro)
            {
                Console.WriteLine("FALHOU: " + erro.Message);
                // Exit code 1 lets scripts detect the failure, since a console message alone does
                // not change the exit status.
                Environment.ExitCode = 1;
            }
            return;
        }

        // Prova o serviço pela ponte (verbo ESTADO) e lê o adaptador direto.
        if (args.Length >= 1 && args[0] == "/prova-servico")
        {
            AnexarConsole();
            // The file name has to be set before CaminhoDaProva is called. Otherwise the delete
            // and the log lines would go to the default "prova.txt".
            _arquivoDaProva = "prova-servico.txt";
            // Deletes the file from the previous run so the log holds only this run. A file that
            // is missing or locked is ignored, and Anotar then appends to it.
            try { File.Delete(CaminhoDaProva()); } catch { }
            Anotar($"elevado: {EstaElevado()}");
            Anotar($"servico instalado: {Gestor.Instalado()}");

            var estado = Ponte.Pedir(Ponte.PrazoRapido, "ESTADO");
            Anotar(estado.Ok ? $"servico respondeu: no ar={estado.Estado?.NoAr}" : $"servico NAO respondeu: {estado.Erro}");

            Anotar("leitura direta do adaptador: " + Tunel.Tunel.DiagnosticoDoAdaptador());
            return;
        }

        // Quanto tempo a procura de ATUALIZAÇÃO leva.
        if (args.Length >= 1 && args[0] == "/prova-atualizacao")
        {
            AnexarConsole();
            _arquivoDaProva = "prova-atualizacao.txt";
            try { File.Delete(CaminhoDaProva()); } catch { }

            Anotar($"versao que o app le de si: {Servicos.Atualizacao.Atual}");

            var relogio = Stopwatch.StartNew();
            var busca = Servicos.Atualizacao.Procurar().GetAwaiter().GetResult();
            relogio.Stop();
            Anotar($"resultado: {busca.Resultado} em {relogio.Elapsed.TotalSeconds:N2}s");
            if (busca.Nova != null) Anotar($"versao nova: {busca.Nova.Numero}");
            return;
        }

        // Quanto tempo cada passo da CONEXÃO leva: a API e o pedido CONECTAR ao serviço.
        if (args.Length >= 1 && args[0] == "/prova-conexao")
        {
            AnexarConsole();
            _arquivoDaProva = "prova-conexao.txt";
            try { File.Delete(CaminhoDaProva()); } catch { }

            var token = Servicos.Cofre.Ler(Servicos.Cofre.Token);
            var aparelho = Servicos.Cofre.Ler(Servicos.Cofre.AparelhoId);
            var chave = Servicos.Cofre.Ler(Servicos.Cofre.ChavePrivada);
            // An explicit server id in args[1] takes precedence over the one read from storage.
            var servidor = args.Length >= 2 ? args[1] : ServidorDoCofre();
            // Stops before any API call if a credential or server is missing. Each flag shows
            // which one was absent, and a missing server asks for the id.
            if (token is null || aparelho is null || chave is null || servidor is null)
            { Anotar("faltou: token=" + (token is not null) + " aparelho=" + (aparelho is not null) + " chave=" + (chave is not null) + " servidor=" + (servidor ?? "(passe o id)")); return; }

            // Queries the dashboard twice so the second timing can be compared with the first,
            // cold call. A failure is logged with its elapsed time and does not stop the remaining
            // steps.
            foreach (var (rotulo, acao) in new (string, Func<Task>)[]
            {
                ("painel",      () => Servicos.Api.ConsultarPainel(token)),
                ("servidores",  () => Servicos.Api.Servidores(token)),
                ("painel de novo", () => Servicos.Api.ConsultarPainel(token)),
                })
            {
                var relogio = Stopwatch.StartNew();
                try { acao().GetAwaiter().GetResult(); Anotar($"api {rotulo}: {relogio.Elapsed.TotalSeconds:N2}s"); }
                catch (Exception erro) { Anotar($"api {rotulo}: falhou em {relogio.Elapsed.TotalSeconds:N2}s ({erro.GetType().Name})"); }
            }

            var relogioDoConectar = Stopwatch.StartNew();
            var resposta = Ponte.Pedir(Ponte.PrazoDeConexao, "CONECTAR", token, aparelho, chave, servidor);
            relogioDoConectar.Stop();
            Anotar($"conectar levou {relogioDoConectar.Elapsed.TotalSeconds:N1}s");
            // Time is formatted as HH:mm:ss. A null handshake prints "nenhum".
            Anotar(resposta.Ok ? $"servico respondeu: noAr={resposta.Estado?.NoAr} handshake={resposta.Estado?.UltimoHandshake?.ToString("HH:mm:ss") ?? "nenhum"}" : $"servico recusou: {resposta.Erro}");
            return;
        }

        // Teste de idioma: quais frases faltam em cada tabela de textos.
        if (args.Length >= 1 && args[0] == "/prova-idioma")
        {
            AnexarConsole();
            _arquivoDaProva = "prova-idioma.txt";
            try { File.Delete(CaminhoDaProva()); } catch { }

            Anotar("idioma do Windows: " + System.Globalization.CultureInfo.CurrentUICulture.Name);
            Anotar($"lingua escolhida: {Servicos.Idioma.Atual}");

            var props = typeof(Servicos.Textos).GetProperties();
            Anotar($"frases por idioma: {props.Length}");
            foreach (var (rotulo, tabela) in new (string, Servicos.Textos)[] { ("portugues", Servicos.Textos.Portugues), ("espanhol", Servicos.Textos.Espanhol), ("ingles", Servicos.Textos.Ingles) })
            {
                // Reads every public property through reflection and counts any value that is not
                // a non-empty string as missing. A property whose type is not string always counts
                // as missing.
                var vazias = props.Where(pr => string.IsNullOrWhiteSpace(pr.GetValue(tabela) as string)).Select(pr => pr.Name).ToList();
                // Lists at most 8 missing names, while the count covers all of them.
                Anotar(vazias.Count == 0 ? $"{rotulo}: completo" : $"{rotulo}: FALTAM {vazias.Count} -> {string.Join(", ", vazias.Take(8))}");
                Anotar($"   amostra: \"{tabela.Conectar}\" | \"{tabela.Desprotegido}\" | \"{tabela.SairDestaConta}\"");
            }
            return;
        }

        // Roda como o serviço do Windows.
        if (args.Length >= 1 && args[0] == "/gestor")
        {
            RodarGestor();
            return;
        }

        // Roda o túnel como serviço; o 3.º argumento é o PID que, ao sair, derruba a conexão.
        if (args.Length >= 2 && args[0] == "/service")
        {
            RodarServico(args);
            return;
        }

        // COM wrappers are set up before Application.Start, because WinRT objects are created as
        // soon as the XAML app starts.
        WinRT.ComWrappersSupport.InitializeComWrappers();
        Application.Start(parametros =>
        {
            // The dispatcher synchronization context has to be set before App is built, so awaits
            // in the UI code resume on the UI thread.
            System.Threading.SynchronizationContext.SetSynchronizationContext(
                new Microsoft.UI.Dispatching.DispatcherQueueSynchronizationContext(
                    Microsoft.UI.Dispatching.DispatcherQueue.GetForCurrentThread()));
            _ = new App();
        });
    }

    /// <summary>Registra o app como notificador e dispara uma notificação de teste. Grava o diagnóstico
    /// em disco, no %LOCALAPPDATA% do app.</summary>
    private static void ProvarNotificacao()
    {
        AnexarConsole();
        try
        {
            _arquivoDaProva = "prova-notificacao.txt";
            try { File.Delete(CaminhoDaProva()); } catch { }
            Anotar("elevado: " + EstaElevado());
            if (!Servicos.Avisos.Ligar()) { Anotar("registro: FALHOU (Avisos.Ligar devolveu false)"); return; }
            Anotar("registro: OK");
            Anotar(Servicos.Avisos.ProtecaoCaiu("Salvador") ? "envio: feito (ver na tela se apareceu)" : "envio: NAO FEITO — o Avisos recusou");
            // Unregisters only after a successful send attempt. If Ligar fails, the early return
            // skips this, and an exception also skips it.
            Servicos.Avisos.Desligar();
            Anotar("registro desfeito");
        }
        catch (Exception erro)
        {
            // Prints the HResult as 8 hex digits, for example 0x80070005, because COM registration
            // errors are identified by that code.
            Anotar($"registro: FALHOU {erro.GetType().Name} 0x{erro.HResult:X8} {erro.Message}");
        }
    }

    /// <summary>O caminho do arquivo da prova, no %LOCALAPPDATA% do app.</summary>
    private static string CaminhoDaProva()
    {
        var pasta = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FenleLia");
        // A failure to create the folder is ignored. The append in Anotar then fails silently, and
        // the line appears only on the console.
        try { Directory.CreateDirectory(pasta); } catch { }
        return Path.Combine(pasta, _arquivoDaProva);
    }

    private static void Anotar(string linha)
    {
        Console.WriteLine(linha);
        // Writing the file is best effort. The console line is always written first.
        try { File.AppendAllText(CaminhoDaProva(), linha + Environment.NewLine); } catch { }
    }

    /// <summary>O id do servidor do COFRE — o local guardado, senão a cidade de Salvador se tiver, senão o 1.º da lista.</summary>
    private static string? ServidorDoCofre()
    {
        try
        {
            var local = Servicos.Cofre.Ler("local");
            // A stored "local" takes precedence over the list. If that value deserializes to null,
            // the list is used instead.
            if (local is not null && System.Text.Json.JsonSerializer.Deserialize<Servicos.Servidor>(local) is { } escolhido) return escolhido.Id;
            var guardado = Servicos.Cofre.Ler("servidores");
            if (guardado is null) return null;
            var lista = System.Text.Json.JsonSerializer.Deserialize<Servicos.ListaDeServidores>(guardado);
            if (lista is null) return null;
            var todos = lista.Paises.SelectMany(p => p.Cidades).ToList();
            // Prefers the first city containing "Salvador", ignoring case, and otherwise takes the
            // first city of the first country. An empty list returns null.
            var servidor = todos.FirstOrDefault(x => x.Cidade.Contains("Salvador", StringComparison.OrdinalIgnoreCase)) ?? todos.FirstOrDefault();
            return servidor?.Id;
        }
        catch { return null; }
    }

    /// <summary>Liga a consola da janela que lançou o app.</summary>
    private static void AnexarConsole()
    {
        // 0xFFFFFFFF is ATTACH_PARENT_PROCESS (-1 as uint). The result is ignored, so when there
        // is no parent console the output goes nowhere and only the file keeps it.
        AttachConsole(0xFFFFFFFF);
        // Grava os caracteres em UTF-8 para os acentos saírem certos.
        try { Console.OutputEncoding = System.Text.Encoding.UTF8; } catch { }
    }

    /// <summary>Se este processo está com token administrativo ELEVADO.</summary>
    private static bool EstaElevado()
    {
        try
        {
            // Reports whether the Administrator role is active. Without elevation under UAC this
            // is false, even for an administrator account.
            using var identidade = System.Security.Principal.WindowsIdentity.GetCurrent();
            return new System.Security.Principal.WindowsPrincipal(identidade)
                .IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
        }
        catch { return false; }
    }

    /// <summary>Roda como serviço do Windows até o Windows parar o serviço.</summary>
    private static void RodarGestor()
    {
        System.ServiceProcess.ServiceBase.Run(new ServicoWindows(Servicos.ConexaoDoServico.Conectar));
    }

    /// <summary>Roda o túnel como serviço; se vier um PID, derruba o túnel quando esse processo sair.</summary>
    private static void RodarServico(string[] args)
    {
        // A missing or non-numeric third argument starts no watcher. The tunnel then runs with
        // nothing tied to another process's lifetime.
        if (args.Length >= 3 && int.TryParse(args[2], out var pid))
        {
            new Thread(() =>
            {
                // Runs on a background thread so it cannot keep the process alive. Any failure,
                // including a PID that no longer exists, is swallowed, and then the tunnel is not
                // taken down when that process exits.
                try { Process.GetProcessById(pid).WaitForExit(); Tunel.Tunel.Derrubar(); } catch { }
            })
            { IsBackground = true }.Start();
        }
        // The second argument is passed through as given; the "/service" branch in Main already
        // requires at least two arguments.
        Tunel.Tunel.RodarComoServico(args[1]);
    }
}
