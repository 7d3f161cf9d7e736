using Microsoft.UI.Xaml;

namespace FenleLia.Servicos;

/// O que trava sem deixar rastro: o aplicativo não tem console, então o
/// diagnóstico vai para um arquivo.
public static class Panes
{
    /// <summary>
    /// Per-user local app data, so each Windows account writes its own file.
    /// </summary>
    public static string Caminho =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                     "FenleLia", "panes.txt");

    /// Tudo que o programa deixaria cair, anotado onde alguém possa ler.
    public static void Vigiar(Application app)
    {
        app.UnhandledException += (_, e) =>
        {
            Anotar("interface", e.Exception);
            // Handled keeps the app running after a UI-thread exception instead of closing it.
            e.Handled = true;   // registrado
        };

        // This handler cannot stop the process from ending; it only gets the record written first.
        // A thrown object that is not an Exception arrives as null and is logged as "(sem
        // exceção)".
        AppDomain.CurrentDomain.UnhandledException += (_, e) =>
            Anotar("processo", e.ExceptionObject as Exception);

        TaskScheduler.UnobservedTaskException += (_, e) =>
        {
            Anotar("tarefa", e.Exception);
            // Marked observed so the task's exception is not escalated further.
            e.SetObserved();
        };
    }

    /// Uma marca com hora no arquivo, para saber até onde o programa chegou.
    public static void Passo(string onde)
    {
        try
        {
            // CreateDirectory does nothing when the folder exists, so calling it on every write
            // costs little.
            Directory.CreateDirectory(Path.GetDirectoryName(Caminho)!);
            File.AppendAllText(Caminho, $"{DateTimeOffset.Now:HH:mm:ss.fff} · {onde}{Environment.NewLine}");
        }
        catch { /* a anotação não pode virar a segunda falha */ }
    }

    /// Para o que o chamador percebeu e sabe engolir: registrar e seguir.
    public static void Registrar(string origem, Exception e)
    {
        Anotar(origem, e);
    }

    private static void Anotar(string origem, Exception e)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Caminho)!);
            File.AppendAllText(Caminho,
                $"=== {DateTimeOffset.Now:yyyy-MM-dd HH:mm:ss zzz} · {origem} ==={Environment.NewLine}" +
                (e == null ? "(sem exceção)" : e.ToString()) + Environment.NewLine +
                (e?.InnerException != null ? $"--- interna ---{Environment.NewLine}{e.InnerException}{Environment.NewLine}" : ""));
        }
        catch { /* a anotação não pode virar a segunda falha */ }
    }
}
