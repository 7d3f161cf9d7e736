/*
 * Manages a Windows service that runs this same executable with /gestor. Installation refuses to
 * proceed if the program or its folder is writable by ordinary accounts. It then recreates the
 * service through the service control manager and starts it. Once running, the service side loops
 * in Rodar, serving one named-pipe request at a time through Atender and Responder. Each request
 * is a line split by Ponte: its first field must match Ponte.Versao, its second names the command,
 * and the reply is a single line built by Ponte.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Text;
using System.Threading;
using Tunnel;

namespace FenleLia.Tunel;

/// Instala, desinstala e roda o serviço do túnel. EXECUTA COMO SYSTEM.
public static class Gestor
{
    public const string Nome = "FenleLiaTunel";
    const string NomeLongo = "FenleLia VPN";
    const string Descricao = "Mantém o túnel do FenleLia VPN. Sem este serviço o aplicativo não consegue proteger a conexão.";

    /// <summary>
    /// Rights that let a holder alter, replace or delete the object or its ACL; any of them in an
    /// Allow rule for an unlisted account counts as ordinary-user write access in
    /// GravavelPorQualquerUm.
    /// </summary>
    const System.Security.AccessControl.FileSystemRights Escrita =
        System.Security.AccessControl.FileSystemRights.WriteData
        | System.Security.AccessControl.FileSystemRights.CreateFiles
        | System.Security.AccessControl.FileSystemRights.AppendData
        | System.Security.AccessControl.FileSystemRights.WriteExtendedAttributes
        | System.Security.AccessControl.FileSystemRights.DeleteSubdirectoriesAndFiles
        | System.Security.AccessControl.FileSystemRights.WriteAttributes
        | System.Security.AccessControl.FileSystemRights.Delete
        | System.Security.AccessControl.FileSystemRights.ChangePermissions
        | System.Security.AccessControl.FileSystemRights.TakeOwnership;

    /// <summary>
    /// Cast to FileSystemRights and OR-ed with Escrita so that rules expressed with generic rights
    /// bits are also caught.
    /// </summary>
    const int GenericoDeEscrita = 0x50000000;

    static string Executavel
    {
        // Path of the running module; Instalar builds the service command line from it, so the
        // service runs this exact file.
        get => Process.GetCurrentProcess().MainModule?.FileName
            ?? throw new InvalidOperationException("Não consegui descobrir o caminho do programa.");
    }

    // ---- Consultar -----------------------------------------------------------

    public static bool Instalado()
    {
        // Connect access is enough to look up the service; failing to reach the manager is
        // reported as not installed instead of throwing.
        nint scm = Win32.OpenSCManager(null, null, Win32.ScmAccessRights.Connect);
        if (scm == nint.Zero) return false;
        try
        {
            nint s = Win32.OpenService(scm, Nome, Win32.ServiceAccessRights.QueryStatus);
            if (s == nint.Zero) return false;
            Win32.CloseServiceHandle(s);
            return true;
        }
        finally { Win32.CloseServiceHandle(scm); }
    }

    /// Se `caminho` pode ser apagado ou trocado por um usuário comum deste computador.
    static bool GravavelPorQualquerUm(string caminho)
    {
        try
        {
            // Reads both explicit and inherited rules as SIDs, so the cast below never meets an
            // account name; a path that is not an existing file is treated as a directory, and if
            // that also fails the catch answers true.
            FileSystemAccessRule[] acl = caminho switch
            {
                string p when new FileInfo(p).Exists => new FileInfo(p).GetAccessControl().GetAccessRules(true, true, typeof(System.Security.Principal.SecurityIdentifier)).Cast<FileSystemAccessRule>().ToArray(),
                _ => new DirectoryInfo(caminho).GetAccessControl().GetAccessRules(true, true, typeof(System.Security.Principal.SecurityIdentifier)).Cast<FileSystemAccessRule>().ToArray(),
            };

            foreach (var regra in acl)
            {
                if (regra.AccessControlType != AccessControlType.Allow) continue;
                // Inherit-only rules apply only to children, not to this object, so they cannot
                // grant write access here.
                if ((regra.PropagationFlags & PropagationFlags.InheritOnly) != 0) continue;
                if ((regra.FileSystemRights & (Escrita | (System.Security.AccessControl.FileSystemRights)GenericoDeEscrita)) == 0) continue;

                System.Security.Principal.SecurityIdentifier sid = (System.Security.Principal.SecurityIdentifier)regra.IdentityReference;

                // Only these accounts may hold write rights; for example, an Allow rule giving
                // Users AppendData on the folder makes the method return true.
                bool contaPermitida =
                    sid.IsWellKnown(System.Security.Principal.WellKnownSidType.BuiltinAdministratorsSid)
                    || sid.IsWellKnown(System.Security.Principal.WellKnownSidType.LocalSystemSid)
                    || sid.Value switch { "S-1-3-0" or "S-1-3-1" => true, _ => false }
                    || sid.Value == "S-1-5-80-956008885-3418522649-1831038044-1853292631-2271478464";   // NT SERVICE\TrustedInstaller

                if (!contaPermitida) return true;
            }
            return false;
        }
        catch { return true; }  // sem conseguir ler as permissões, não ouso pressupor inocência
    }

    // ---- Quem pede: este processo de agora --------------------------------

    public static void Instalar()
    {
        // Both the folder and the executable are checked, because replacing either would let
        // someone choose what runs as the service.
        string dir = Path.GetDirectoryName(Executavel)
            ?? throw new InvalidOperationException("Não descobri a pasta do programa.");
        foreach (string caminho in new[] { dir, Executavel })
        {
            if (GravavelPorQualquerUm(caminho))
                throw new InvalidOperationException(
                    $"Não posso instalar o serviço a partir de \"{caminho}\": qualquer usuário desta máquina pode escrever aí, e o serviço roda com poderes de sistema. Instale o FenleLia em Arquivos de Programas.");
        }

        // The path is quoted so spaces in it cannot split the command line; /gestor is the
        // argument the service process is started with.
        string binPath = $"\"{Executavel}\" /gestor";

        nint scm = Win32.OpenSCManager(null, null, Win32.ScmAccessRights.AllAccess);
        if (scm == nint.Zero) throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());

        try
        {
            nint s = Win32.OpenService(scm, Nome, Win32.ServiceAccessRights.AllAccess);
            // An existing service is always removed and recreated, so the binary path and settings
            // come from this run; the manager handle is closed first because Desinstalar opens its
            // own, and it is reopened afterwards.
            if (s != nint.Zero)
            {
                Win32.CloseServiceHandle(s);
                Win32.CloseServiceHandle(scm);
                Desinstalar();
                scm = Win32.OpenSCManager(null, null, Win32.ScmAccessRights.AllAccess);
                if (scm == nint.Zero) throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                s = nint.Zero;
            }

            if (s == nint.Zero)
            {
                // Na instalação depois de uma remoção ainda aparece 1072: o SCM ainda
                // está descarregando o nome.
                for (int tentativa = 0; ; tentativa++)
                {
                    // Dependencies are a double-null-terminated list, the final NUL coming from
                    // string marshalling; the service starts automatically at boot.
                    s = Win32.CreateService(
                        scm, Nome, NomeLongo,
                        Win32.ServiceAccessRights.AllAccess,
                        Win32.ServiceType.Win32OwnProcess,
                        Win32.ServiceStartType.Auto,
                        Win32.ServiceError.Normal,
                        binPath,
                        null,
                        nint.Zero,
                        "Nsi\0TcpIp\0",   // dependências
                        null, null);

                    if (s != nint.Zero) break;

                    int erro = Marshal.GetLastWin32Error();
                    // Only the marked-for-delete error is retried, at most 21 attempts half a
                    // second apart (about ten seconds); any other error throws at once.
                    if (erro != 1072 /*ERROR_SERVICE_MARKED_FOR_DELETE*/ || tentativa >= 20)
                        throw new System.ComponentModel.Win32Exception(erro);

                    Thread.Sleep(500);
                }

                Win32.ServiceDescription d = new() { lpDescription = Descricao };
                // The description is set only after a successful create; its result is not
                // checked.
                Win32.ChangeServiceConfig2(s, Win32.ServiceConfigType.Description, ref d);
            }

            try
            {
                // An already running service counts as success, so calling Instalar twice does not
                // fail.
                if (!Win32.StartService(s, 0, null))
                {
                    int erro = Marshal.GetLastWin32Error();
                    // 1056 = ERROR_SERVICE_ALREADY_RUNNING
                    if (erro != 1056)
                        throw new System.ComponentModel.Win32Exception(erro);
                }
            }
            finally
            {
                Win32.CloseServiceHandle(s);
            }
        }
        finally
        {
            Win32.CloseServiceHandle(scm);
        }
    }

    public static void Desinstalar()
    {
        nint scm = Win32.OpenSCManager(null, null, Win32.ScmAccessRights.AllAccess);
        if (scm == nint.Zero) throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
        try
        {
            nint s = Win32.OpenService(scm, Nome, Win32.ServiceAccessRights.AllAccess);
            // Absence of the service is not an error, which lets Instalar call this
            // unconditionally.
            if (s == nint.Zero) return;
            try
            {
                Win32.ServiceStatus st = new();
                // Waits up to 30 polls of 500 ms (about 15 seconds) for Stopped, ending early if
                // the status query fails; the delete is issued regardless, and the manager removes
                // the service once it stops and all handles close.
                Win32.ControlService(s, Win32.ServiceControl.Stop, st);
                for (int i = 0; i < 30 && Win32.QueryServiceStatus(s, st) && st.dwCurrentState != Win32.ServiceState.Stopped; i++)
                    Thread.Sleep(500);

                Win32.DeleteService(s);
            }
            finally { Win32.CloseServiceHandle(s); }
        }
        finally { Win32.CloseServiceHandle(scm); }
    }

    // ---- Quem roda: o serviço ---------------------------------------------

    public static void Rodar(Func<string[], EstadoDoTunel> conectar)
    {
        // Counts consecutive failures only: a successful Atender resets the count, so 9 failures
        // followed by one success return it to 0, while ten failures in a row end the loop and
        // with it the service's work.
        int falhas = 0;
        while (falhas < 10)
        {
            try { Atender(conectar); falhas = 0; }
            catch { falhas++; Thread.Sleep(1000); }
        }
    }

    /// <summary>
    /// Handles exactly one client: the pipe allows a single instance and is disposed on return, and
    /// Rodar creates a new one for the next request.
    /// </summary>
    static void Atender(Func<string[], EstadoDoTunel> conectar)
    {
        using NamedPipeServerStream pipe = NamedPipeServerStreamAcl.Create(
            Ponte.Nome,
            PipeDirection.InOut,
            1,
            PipeTransmissionMode.Byte,
            PipeOptions.None,
            0, 0,
            Ponte.Permissoes(),
            HandleInheritability.None,
            0);
        // Blocks until a client connects; there is no timeout.
        pipe.WaitForConnection();

        using StreamReader leitura = new(pipe, new UTF8Encoding(false), true, -1, true);
        using StreamWriter  escrita  = new(pipe, new UTF8Encoding(false), -1, true) { AutoFlush = true };

        // Reads one line only; a client that disconnects without sending gets no reply.
        string? pedido = leitura.ReadLine();
        if (pedido == null) return;

        string[] partes = Ponte.Separar(pedido);
        // Field 0 is the protocol version and field 1 the command, so a request with fewer than
        // two fields is rejected with the same version message.
        if (partes.Length < 2 || partes[0] != Ponte.Versao)
        {
            escrita.WriteLine(Ponte.Montar("ERRO", "Versão do FenleLia diferente da do serviço. Reinicie o computador."));
            return;
        }

        escrita.WriteLine(Responder(partes, conectar));
    }

    static string Responder(string[] partes, Func<string[], EstadoDoTunel> conectar)
    {
        try
        {
            // Every reply is a single line; exceptions from the tunnel or the callback become an
            // ERRO reply instead of reaching Rodar's failure counter.
            switch (partes[1])
            {
                case "ESTADO":
                    return Ponte.EscreverEstado(Tunel.Estado());

                case "DESCONECTAR":
                    Tunel.Derrubar();
                    return Ponte.EscreverEstado(Tunel.Estado());

                case "CONECTAR":
                    // Fields after the command are passed to the callback, as an empty array when
                    // the request had only two fields.
                    return Ponte.EscreverEstado(conectar(partes[2..]));

                default:
                    return Ponte.Montar("ERRO", $"Não conheço o pedido \"{partes[1]}\".");
            }
        }
        catch (Exception ex) { return Ponte.Montar("ERRO", ex.Message); }
    }
}
