using System.Diagnostics.CodeAnalysis;

namespace FenleLia.Servicos;

/// <summary>Tudo o que a tela diz no idioma escolhido, numa página só.</summary>
/// <remarks>
///   Agrega os três idiomas que o aplicativo fala: português, espanhol e inglês.
/// </remarks>
public sealed class Textos
{
	/// <summary>
	/// SetsRequiredMembers tells the compiler this constructor fills every required property, so
	/// "new Textos()" compiles with no initializer at all. The constructor body is empty, though,
	/// so any property not set in an object initializer stays null despite its non-nullable type.
	/// The three tables below do not use this constructor.
	/// </summary>
	[SetsRequiredMembers]
	public Textos() { }

	/// <summary>
	/// This constructor has no SetsRequiredMembers, so the compiler rejects any initializer that
	/// leaves out a required property. Every language table goes through here, which means a string
	/// added to the class must be filled in Portugues, Espanhol and Ingles before the project
	/// builds again. The argument is not read.
	/// </summary>
	public Textos(TabelaCompleta _) { }

	// --- navegação e itens da janela ---
	public required string Voltar { get; init; }
	public required string SuaConta { get; init; }
	public required string EscolherLocal { get; init; }
	public required string Protegido { get; init; }
	public required string Desprotegido { get; init; }
	public required string Mudando { get; init; }
	public required string ProtegidoDetalhe { get; init; }
	public required string DesprotegidoDetalhe { get; init; }
	public required string MudandoDetalhe { get; init; }
	public required string Conectar { get; init; }
	public required string Desconectar { get; init; }
	public required string EscolherUmLocal { get; init; }
	/// <summary>
	/// RedeFenleLia is a plain label. RedePropriaDoFenleLia takes one argument in front of the
	/// middle dot, for example "{0} · rede própria do FenleLia".
	/// </summary>
	public required string RedeFenleLia { get; init; }
	public required string RedePropriaDoFenleLia { get; init; }
	/// <summary>
	/// This is the plural form only. Callers that need a singular must choose another string, as
	/// NAparelhos and UmAparelho do for devices.
	/// </summary>
	public required string NLocais { get; init; }
	/// <summary>
	/// There are two slots, {0} and {1}, filled in that order in every language. The single-slot
	/// tooltip is DicaDaBandeja.
	/// </summary>
	public required string DicaDaBandejaComLocal { get; init; }
	public required string Baixando { get; init; }
	public required string Enviando { get; init; }
	public required string Recebido { get; init; }
	public required string Enviado { get; init; }
	/// <summary>
	/// {0} receives text already formatted by the caller. No format specifier appears in the
	/// pattern.
	/// </summary>
	public required string UltimaTrocaDeChaves { get; init; }
	public required string SemPlanoTitulo { get; init; }
	public required string SemPlanoTexto { get; init; }
	public required string VerOsPlanos { get; init; }
	public required string AindaNaoFaleiComOServico { get; init; }
	public required string ConexaoNaoSeCompletou { get; init; }
	public required string NaoConseguiDesligar { get; init; }
	/// <summary>
	/// {0} is appended after a full sentence, so the argument should read as its own sentence. With
	/// an empty argument, the message ends with a trailing space.
	/// </summary>
	public required string NaoConseguiDesligarPorque { get; init; }
	public required string BuscarCidadeOuPais { get; init; }
	public required string Medir { get; init; }
	public required string BuscandoOsLocais { get; init; }
	public required string NenhumLocalPorAqui { get; init; }
	/// <summary>
	/// {0} sits inside typographic quotes in all three languages. The caller passes the raw search
	/// text without quotes.
	/// </summary>
	public required string NenhumLocalCom { get; init; }
	public required string LocaisNaoChegaram { get; init; }
	public required string NaoConseguiMedir { get; init; }
	public required string NaoMedido { get; init; }
	public required string NenhumLocalRespondeu { get; init; }
	/// <summary>
	/// Two patterns describe speed test results. MedidosPeloTunel takes the measured count in {0}.
	/// ResponderamDeTentados takes the answered count in {0} and the attempted count in {1}, for
	/// example "3 de 5 responderam."
	/// </summary>
	public required string MedidosPeloTunel { get; init; }
	public required string ResponderamDeTentados { get; init; }
	public required string Entrar { get; init; }

	/// <summary>Recaditinho do login: a conta de cada e-mail é criada na hora, não há cadastro separado.</summary>
	public required string NovoPorAqui { get; init; }
	public required string SeuEmail { get; init; }
	public required string EmailExemplo { get; init; }
	public required string ReceberCodigo { get; init; }
	public required string MandamosUmCodigo { get; init; }
	/// <summary>
	/// {0} is the e-mail address shown back to the user.
	/// </summary>
	public required string MandamosParaEmail { get; init; }
	public required string CodigoDe6Digitos { get; init; }
	public required string UsarOutroEmail { get; init; }
	public required string DigiteUmEmailValido { get; init; }
	public required string DigiteOCodigo { get; init; }
	public required string OCodigoTem6Digitos { get; init; }
	public required string NaoConseguiPedirCodigo { get; init; }
	public required string NaoConseguiEntrar { get; init; }
	public required string Conta { get; init; }
	public required string VoceEntrouComo { get; init; }
	public required string Assinatura { get; init; }
	public required string AssinaturaAtiva { get; init; }
	public required string PlanoAnual { get; init; }
	public required string PlanoMensal { get; init; }
	/// <summary>
	/// {0} is a date formatted by the caller. The tables do not apply any culture format.
	/// </summary>
	public required string ValeAte { get; init; }
	public required string UsadoOntem { get; init; }
	public required string SemAssinaturaAtiva { get; init; }
	public required string AssinadoPelaAppStore { get; init; }
	public required string AssinadoPeloGooglePlay { get; init; }
	public required string AssinadoNoSite { get; init; }
	public required string AssinaturaValeTodos { get; init; }
	public required string GerenciarNoSite { get; init; }
	public required string VerOsPlanosNoSite { get; init; }
	public required string MeusAparelhos { get; init; }
	public required string EsteComputador { get; init; }
	public required string Remover { get; init; }
	public required string NenhumAparelhoAinda { get; init; }
	public required string NenhumAparelhoSemPlano { get; init; }
	/// <summary>
	/// This is the plural pattern. UmAparelho is a fixed string for exactly one device, and
	/// NAparelhos with 1 would read "1 aparelhos". Zero has its own texts: NenhumAparelhoAinda and
	/// NenhumAparelhoSemPlano.
	/// </summary>
	public required string NAparelhos { get; init; }
	public required string UmAparelho { get; init; }
	/// <summary>
	/// This reads as a continuation of the count, for example "2 aparelhos" followed by "de 5 do
	/// seu plano". {0} is the plan limit.
	/// </summary>
	public required string DeNDoSeuPlano { get; init; }
	public required string SemRegistroDeUso { get; init; }
	/// <summary>
	/// The last-use labels come in a family: SemRegistroDeUso when there is no record, UsadoHoje,
	/// UsadoOntem, UsadoHaNDias with a day count, and UltimoUsoEm with a date. UsadoHaNDias has no
	/// singular form, so a count of 1 reads "1 dias".
	/// </summary>
	public required string UsadoHoje { get; init; }

	/// <summary>
	/// {0} is a number of days. It should be 2 or more, because today and yesterday have their own
	/// strings.
	/// </summary>
	public required string UsadoHaNDias { get; init; }
	/// <summary>
	/// {0} is a date formatted by the caller.
	/// </summary>
	public required string UltimoUsoEm { get; init; }
	public required string NaoConseguiAtualizar { get; init; }
	public required string RemoverEsteAparelho { get; init; }
	public required string RemoverAparelhoTexto { get; init; }
	public required string NaoConseguiRemover { get; init; }
	public required string Comportamento { get; init; }
	public required string AbrirJuntoComWindows { get; init; }
	public required string AbrirJuntoDetalhe { get; init; }
	public required string IdiomaTitulo { get; init; }
	public required string IdiomaDetalhe { get; init; }
	public required string VersaoDoAplicativo { get; init; }
	public required string ProtecaoCaiDuranteAtualizacao { get; init; }
	public required string ProcurarAtualizacao { get; init; }
	public required string Procurando { get; init; }
	public required string InstalarAgora { get; init; }
	public required string BaixarVersaoNova { get; init; }
	/// <summary>
	/// The version patterns (BaixandoVersao, VersaoProntaParaInstalar, VersaoDisponivel) each take
	/// the version text in {0}.
	/// </summary>
	public required string BaixandoVersao { get; init; }
	public required string VersaoProntaParaInstalar { get; init; }
	public required string VersaoDisponivel { get; init; }
	/// <summary>
	/// {0} is the installed version, for example "FenleLia VPN 2.1 — em dia."
	/// </summary>
	public required string EmDia { get; init; }
	/// <summary>
	/// This message says the downloaded package will not be installed. Whoever shows it must not go
	/// on to start the installer.
	/// </summary>
	public required string PacoteNaoConfere { get; init; }
	public required string NaoConseguiAbrirInstalador { get; init; }
	public required string NaoConseguiVerificar { get; init; }
	public required string RecarregarConta { get; init; }
	public required string SairDestaConta { get; init; }
	public required string SairDaContaTitulo { get; init; }
	/// <summary>
	/// Sign-out texts are chosen by connection state. SairComConexao is for when a tunnel is up,
	/// and SairSemConexao is for when none is up.
	/// </summary>
	public required string SairComConexao { get; init; }
	public required string SairSemConexao { get; init; }
	public required string Ficar { get; init; }
	/// <summary>
	/// This message says the account stayed signed in. Show it only when the sign-out really
	/// stopped because disconnecting failed.
	/// </summary>
	public required string NaoConseguiDesligarEntaoNaoSai { get; init; }
	public required string Cancelar { get; init; }
	/// <summary>
	/// In English, Sair and SairDestaConta are both "Sign out". Any code that tells buttons apart
	/// by caption text will see them as equal in that language.
	/// </summary>
	public required string Sair { get; init; }
	public required string Abrir { get; init; }
	public required string AbrirOFenleLia { get; init; }
	/// <summary>
	/// This tooltip has one slot. The version with a location is DicaDaBandejaComLocal.
	/// </summary>
	public required string DicaDaBandeja { get; init; }
	/// <summary>
	/// {0} is glued directly to the verb with no space. It is meant to receive EmCidade, formatted
	/// with the city, or an empty string. For example, "A proteção caiu" + " em Lisboa" + "." gives
	/// "A proteção caiu em Lisboa.", and "" gives "A proteção caiu.".
	/// </summary>
	public required string ProtecaoCaiu { get; init; }
	public required string Reconectar { get; init; }
	/// <summary>
	/// The leading space is part of the pattern. It is what separates the city from the word before
	/// it in ProtecaoCaiu, so trimming it runs the words together.
	/// </summary>
	public required string EmCidade { get; init; }

	// --- erros da plataforma ---
	public required string CodigoNaoConfere { get; init; }
	public required string CodigoVenceu { get; init; }
	public required string ContaSemAssinatura { get; init; }
	public required string SessaoTerminou { get; init; }
	public required string LimiteDeAparelhos { get; init; }

	/// <summary>
	/// The Api strings cover no answer, an unreadable reply, no session returned, and a generic
	/// failure. ApiErroGenerico shows a code in {0} inside parentheses.
	/// </summary>
	public required string ApiNaoRespondeu { get; init; }
	public required string ApiRespostaEstranha { get; init; }
	public required string ApiSemSessao { get; init; }
	public required string ApiErroGenerico { get; init; }
	/// <summary>
	/// Unlike the Api messages, this one tells the user they are still signed in. Use it only where
	/// the session is kept.
	/// </summary>
	public required string RecadoSemPainel { get; init; }

	// --- controle do servico ---
	public required string ServicoNaoInstalado { get; init; }
	public required string ServicoNaoRespondeu { get; init; }
	/// <summary>
	/// {0} is a file name, shown as is. The message asks the user to reinstall.
	/// </summary>
	public required string InstalacaoIncompleta { get; init; }

	/// <summary>
	/// Static readonly fields are initialized in textual order when the class is first used. The
	/// three tables do not refer to each other, so their order does not matter.
	/// </summary>
	public static readonly Textos Portugues = new Textos(TabelaCompleta.Sim)
	{
		Voltar = "Voltar",
		SuaConta = "Sua conta",
		EscolherLocal = "Escolher local",
		Protegido = "Protegido",
		Desprotegido = "Desprotegido",
		Mudando = "Mudando",
		ProtegidoDetalhe = "Seu tráfego passa pelo túnel do FenleLia.",
		DesprotegidoDetalhe = "Seu tráfego sai direto, sem proteção.",
		MudandoDetalhe = "Um instante…",
		Conectar = "Conectar",
		Desconectar = "Desconectar",
		EscolherUmLocal = "Escolher um local",
		RedeFenleLia = "Rede FenleLia",
		RedePropriaDoFenleLia = "{0} · rede própria do FenleLia",
		NLocais = "{0} locais",
		DicaDaBandejaComLocal = "FenleLia VPN — {0}, {1}",
		Baixando = "Baixando",
		Enviando = "Enviando",
		Recebido = "Recebido",
		Enviado = "Enviado",
		UltimaTrocaDeChaves = "Última troca de chaves: {0}",
		SemPlanoTitulo = "Sua conta ainda não tem um plano ativo.",
		SemPlanoTexto = "A assinatura é feita no nosso site, em poucos minutos.",
		VerOsPlanos = "Ver os planos",
		AindaNaoFaleiComOServico = "Ainda não consegui falar com o FenleLia.",
		ConexaoNaoSeCompletou = "A conexão não se completou. Tente de novo; se persistir, fale com o suporte.",
		NaoConseguiDesligar = "Não consegui desligar a proteção agora. Tente de novo.",
		NaoConseguiDesligarPorque = "Não consegui desligar a proteção. {0}",
		BuscarCidadeOuPais = "Buscar cidade ou país",
		Medir = "Medir",
		BuscandoOsLocais = "Buscando os locais…",
		NenhumLocalPorAqui = "Nenhum local por aqui.",
		NenhumLocalCom = "Nenhum local com “{0}”.",
		LocaisNaoChegaram = "Os locais ainda não chegaram. Volte em instantes.",
		NaoConseguiMedir = "Não consegui medir agora.",
		NaoMedido = "não medido",
		NenhumLocalRespondeu = "Nenhum local respondeu ao teste.",
		MedidosPeloTunel = "{0} medidos — pelo túnel, com a VPN ligada.",
		ResponderamDeTentados = "{0} de {1} responderam.",

		Entrar = "Entrar",
		NovoPorAqui = "Novo por aqui? Entre com o seu e-mail: a conta é criada na hora.",
		SeuEmail = "Seu e-mail",
		EmailExemplo = "voce@exemplo.com",
		ReceberCodigo = "Receber código",
		MandamosUmCodigo = "Mandamos um código de 6 dígitos. Sem senha para criar nem lembrar.",
		MandamosParaEmail = "Mandamos um código de 6 dígitos para {0}.",
		CodigoDe6Digitos = "Código de 6 dígitos",
		UsarOutroEmail = "Usar outro e-mail",
		DigiteUmEmailValido = "Digite um e-mail válido.",
		DigiteOCodigo = "Digite o código",
		OCodigoTem6Digitos = "O código tem 6 dígitos.",
		NaoConseguiPedirCodigo = "Não consegui pedir o código agora. Tente de novo.",
		NaoConseguiEntrar = "Não consegui entrar agora. Tente de novo.",
		Conta = "Conta",
		VoceEntrouComo = "Você entrou como",
		Assinatura = "Assinatura",
		AssinaturaAtiva = "Assinatura ativa",
		PlanoAnual = "Plano anual",
		PlanoMensal = "Plano mensal",
		ValeAte = "Vale até {0}",
		UsadoOntem = "usado ontem",
		SemAssinaturaAtiva = "Sem assinatura ativa",
		AssinadoPelaAppStore = "Assinado pela App Store.",
		AssinadoPeloGooglePlay = "Assinado pelo Google Play.",
		AssinadoNoSite = "Assinado no site do FenleLia.",
		AssinaturaValeTodos = "A assinatura vale para todos os seus aparelhos ao mesmo tempo.",
		GerenciarNoSite = "Gerenciar no site",
		VerOsPlanosNoSite = "Ver os planos no site",
		MeusAparelhos = "Meus aparelhos",
		EsteComputador = "este computador",
		Remover = "Remover",
		NenhumAparelhoAinda = "Nenhum aparelho cadastrado ainda. Ele entra na lista quando você conectar.",
		NenhumAparelhoSemPlano = "Nenhum aparelho cadastrado. Com uma assinatura ativa, este computador "
			+ "entra na lista na primeira conexão.",
		NAparelhos = "{0} aparelhos",
		UmAparelho = "1 aparelho",
		DeNDoSeuPlano = "de {0} do seu plano",
		SemRegistroDeUso = "sem registro de uso",
		UsadoHoje = "usado hoje",
		UsadoHaNDias = "usado há {0} dias",
		UltimoUsoEm = "último uso em {0}",
		NaoConseguiAtualizar = "Não consegui atualizar agora. Tente de novo em instantes.",
		RemoverEsteAparelho = "Remover este aparelho?",
		RemoverAparelhoTexto = "Ele perde o acesso e a vaga volta para o seu plano. Para usar de novo, "
			+ "basta entrar na conta naquele aparelho.",
		NaoConseguiRemover = "Não consegui remover agora. Tente de novo em instantes.",
		Comportamento = "Comportamento",
		AbrirJuntoComWindows = "Abrir junto com o Windows",
		AbrirJuntoDetalhe = "O FenleLia começa na bandeja, sem abrir a janela.",
		IdiomaTitulo = "Idioma",
		IdiomaDetalhe = "Vale quando você abrir o FenleLia de novo.",
		VersaoDoAplicativo = "Versão do aplicativo",
		ProtecaoCaiDuranteAtualizacao = "A proteção cai por alguns segundos durante a atualização.",
		ProcurarAtualizacao = "Procurar atualização",
		Procurando = "Procurando…",
		InstalarAgora = "Instalar agora",
		BaixarVersaoNova = "Baixar a versão nova",
		BaixandoVersao = "Baixando a versão {0}…",
		VersaoProntaParaInstalar = "Versão {0} pronta para instalar.",
		VersaoDisponivel = "Versão {0} disponível.",
		EmDia = "FenleLia VPN {0} — em dia.",
		PacoteNaoConfere = "O pacote baixado não confere. Não vou instalá-lo.",
		NaoConseguiAbrirInstalador = "Não consegui abrir o instalador.",
		NaoConseguiVerificar = "Não consegui verificar agora. Tente mais tarde.",
		RecarregarConta = "Recarregar conta",
		SairDestaConta = "Sair desta conta",
		SairDaContaTitulo = "Sair desta conta?",
		SairComConexao = "A conexão será desligada e seu tráfego volta a sair sem proteção.",
		SairSemConexao = "Você precisará do código do e-mail para entrar de novo.",
		Ficar = "Ficar",
		NaoConseguiDesligarEntaoNaoSai = "Não consegui desligar a proteção agora, então não saí da conta.",
		Cancelar = "Cancelar",
		Sair = "Sair",
		Abrir = "Abrir",
		AbrirOFenleLia = "Abrir o FenleLia",
		DicaDaBandeja = "FenleLia VPN — {0}",
		ProtecaoCaiu = "A proteção caiu{0}. Sua internet voltou a sair sem o FenleLia.",
		Reconectar = "Reconectar",
		EmCidade = " em {0}",

		CodigoNaoConfere = "Esse código não confere. Confira o e-mail e tente de novo.",
		CodigoVenceu = "Esse código venceu. Peça um novo.",
		ContaSemAssinatura = "Esta conta não tem assinatura ativa.",
		SessaoTerminou = "Sua sessão terminou. Entre de novo.",
		LimiteDeAparelhos = "Você já usou todas as vagas do seu plano.",
		ApiNaoRespondeu = "O FenleLia não respondeu agora. Tente de novo em instantes.",
		ApiRespostaEstranha = "O FenleLia respondeu de um jeito que este app não entendeu.",
		ApiSemSessao = "O FenleLia não devolveu a sessão.",
		ApiErroGenerico = "Não consegui falar com o FenleLia agora (código {0}).",
		RecadoSemPainel = "Não consegui falar com o FenleLia agora. Você continua conectado à sua conta.",
		ServicoNaoInstalado = "O serviço do FenleLia não está instalado nesta máquina. "
			+ "Reinstale o aplicativo.",
		ServicoNaoRespondeu = "O serviço do FenleLia não respondeu.",
		InstalacaoIncompleta = "O FenleLia está incompleto: falta o arquivo {0} na pasta do programa. "
			+ "Reinstale o aplicativo."
	};

	/// <summary>
	/// The Spanish table uses voseo forms such as "Probá", "Sos", "Escribí" and "Entrá". New
	/// strings should keep that register.
	/// </summary>
	public static readonly Textos Espanhol = new Textos(TabelaCompleta.Sim)
	{
		Voltar = "Volver",
		SuaConta = "Tu cuenta",
		EscolherLocal = "Elegir lugar",
		Protegido = "Protegido",
		Desprotegido = "Sin protección",
		Mudando = "Cambiando",
		ProtegidoDetalhe = "Tu tráfico pasa por el túnel de FenleLia.",
		DesprotegidoDetalhe = "Tu tráfico sale directo, sin protección.",
		MudandoDetalhe = "Un momento…",
		Conectar = "Conectar",
		Desconectar = "Desconectar",
		EscolherUmLocal = "Elegir un lugar",
		RedeFenleLia = "Red FenleLia",
		RedePropriaDoFenleLia = "{0} · red propia de FenleLia",
		NLocais = "{0} lugares",
		DicaDaBandejaComLocal = "FenleLia VPN — {0}, {1}",
		Baixando = "Bajando",
		Enviando = "Subiendo",
		Recebido = "Recibido",
		Enviado = "Enviado",
		UltimaTrocaDeChaves = "Último cambio de claves: {0}",
		SemPlanoTitulo = "Tu cuenta todavía no tiene un plan activo.",
		SemPlanoTexto = "La suscripción se hace en nuestro sitio, en pocos minutos.",
		VerOsPlanos = "Ver los planes",
		AindaNaoFaleiComOServico = "Todavía no pude hablar con FenleLia.",
		ConexaoNaoSeCompletou = "La conexión no se completó. Probá de nuevo; si sigue igual, "
			+ "hablá con soporte.",
		NaoConseguiDesligar = "No pude apagar la protección ahora. Probá de nuevo.",
		NaoConseguiDesligarPorque = "No pude apagar la protección. {0}",
		BuscarCidadeOuPais = "Buscar ciudad o país",
		Medir = "Medir",
		BuscandoOsLocais = "Buscando los lugares…",
		NenhumLocalPorAqui = "Ningún lugar por acá.",
		NenhumLocalCom = "Ningún lugar con “{0}”.",
		LocaisNaoChegaram = "Los lugares todavía no llegaron. Volvé en un momento.",
		NaoConseguiMedir = "No pude medir ahora.",
		NaoMedido = "sin medir",
		NenhumLocalRespondeu = "Ningún lugar respondió a la prueba.",
		MedidosPeloTunel = "{0} medidos — por el túnel, con la VPN encendida.",
		ResponderamDeTentados = "{0} de {1} respondieron.",

		Entrar = "Entrar",
		NovoPorAqui = "¿Sos nuevo? Entrá con tu correo: la cuenta se crea al instante.",
		SeuEmail = "Tu correo",
		EmailExemplo = "vos@ejemplo.com",
		ReceberCodigo = "Recibir código",
		MandamosUmCodigo = "Mandamos un código de 6 dígitos. Sin contraseña para crear ni recordar.",
		MandamosParaEmail = "Mandamos un código de 6 dígitos a {0}.",
		CodigoDe6Digitos = "Código de 6 dígitos",
		UsarOutroEmail = "Usar otro correo",
		DigiteUmEmailValido = "Escribí un correo válido.",
		DigiteOCodigo = "Escribí el código",
		OCodigoTem6Digitos = "El código tiene 6 dígitos.",
		NaoConseguiPedirCodigo = "No pude pedir el código ahora. Probá de nuevo.",
		NaoConseguiEntrar = "No pude entrar ahora. Probá de nuevo.",
		Conta = "Cuenta",
		VoceEntrouComo = "Entraste como",
		Assinatura = "Suscripción",
		AssinaturaAtiva = "Suscripción activa",
		PlanoAnual = "Plan anual",
		PlanoMensal = "Plan mensual",
		ValeAte = "Vale hasta {0}",
		UsadoOntem = "usado ayer",
		SemAssinaturaAtiva = "Sin suscripción activa",
		AssinadoPelaAppStore = "Suscripto por la App Store.",
		AssinadoPeloGooglePlay = "Suscripto por Google Play.",
		AssinadoNoSite = "Suscripto en el sitio de FenleLia.",
		AssinaturaValeTodos = "La suscripción vale para todos tus dispositivos al mismo tiempo.",
		GerenciarNoSite = "Gestionar en el sitio",
		VerOsPlanosNoSite = "Ver los planes en el sitio",
		MeusAparelhos = "Mis dispositivos",
		EsteComputador = "esta computadora",
		Remover = "Quitar",
		NenhumAparelhoAinda = "Ningún dispositivo registrado todavía. Entra en la lista cuando te conectes.",
		NenhumAparelhoSemPlano = "Ningún dispositivo registrado. Con una suscripción activa, esta "
			+ "computadora entra en la lista en la primera conexión.",
		NAparelhos = "{0} dispositivos",
		UmAparelho = "1 dispositivo",
		DeNDoSeuPlano = "de {0} de tu plan",
		SemRegistroDeUso = "sin registro de uso",
		UsadoHoje = "usado hoy",
		UsadoHaNDias = "usado hace {0} días",
		UltimoUsoEm = "último uso el {0}",
		NaoConseguiAtualizar = "No pude actualizar ahora. Probá de nuevo en un momento.",
		RemoverEsteAparelho = "¿Quitar este dispositivo?",
		RemoverAparelhoTexto = "Pierde el acceso y el lugar vuelve a tu plan. Para usarlo de nuevo, "
			+ "basta con entrar en la cuenta desde ese dispositivo.",
		NaoConseguiRemover = "No pude quitarlo ahora. Probá de nuevo en un momento.",
		Comportamento = "Comportamiento",
		AbrirJuntoComWindows = "Abrir junto con Windows",
		AbrirJuntoDetalhe = "FenleLia arranca en la bandeja, sin abrir la ventana.",
		IdiomaTitulo = "Idioma",
		IdiomaDetalhe = "Vale cuando abras FenleLia de nuevo.",
		VersaoDoAplicativo = "Versión de la aplicación",
		ProtecaoCaiDuranteAtualizacao = "La protección se cae por unos segundos durante la actualización.",
		ProcurarAtualizacao = "Buscar actualización",
		Procurando = "Buscando…",
		InstalarAgora = "Instalar ahora",
		BaixarVersaoNova = "Bajar la versión nueva",
		BaixandoVersao = "Bajando la versión {0}…",
		VersaoProntaParaInstalar = "Versión {0} lista para instalar.",
		VersaoDisponivel = "Versión {0} disponible.",
		EmDia = "FenleLia VPN {0} — al día.",
		PacoteNaoConfere = "El paquete que bajé no coincide. No lo voy a instalar.",
		NaoConseguiAbrirInstalador = "No pude abrir el instalador.",
		NaoConseguiVerificar = "No pude verificar ahora. Probá más tarde.",
		RecarregarConta = "Recargar cuenta",
		SairDestaConta = "Salir de esta cuenta",
		SairDaContaTitulo = "¿Salir de esta cuenta?",
		SairComConexao = "La conexión se va a apagar y tu tráfico vuelve a salir sin protección.",
		SairSemConexao = "Vas a necesitar el código del correo para entrar de nuevo.",
		Ficar = "Quedarme",
		NaoConseguiDesligarEntaoNaoSai = "No pude apagar la protección ahora, así que no salí de la cuenta.",
		Cancelar = "Cancelar",
		Sair = "Salir",
		Abrir = "Abrir",
		AbrirOFenleLia = "Abrir FenleLia",
		DicaDaBandeja = "FenleLia VPN — {0}",
		ProtecaoCaiu = "La protección se cayó{0}. Tu internet volvió a salir sin FenleLia.",
		Reconectar = "Reconectar",
		EmCidade = " en {0}",

		CodigoNaoConfere = "Ese código no coincide. Revisá el correo y probá de nuevo.",
		CodigoVenceu = "Ese código venció. Pedí uno nuevo.",
		ContaSemAssinatura = "Esta cuenta no tiene suscripción activa.",
		SessaoTerminou = "Tu sesión terminó. Entrá de nuevo.",
		LimiteDeAparelhos = "Ya usaste todos los lugares de tu plan.",
		ApiNaoRespondeu = "FenleLia no respondió ahora. Probá de nuevo en un momento.",
		ApiRespostaEstranha = "FenleLia respondió de una forma que esta aplicación no entendió.",
		ApiSemSessao = "FenleLia no devolvió la sesión.",
		ApiErroGenerico = "No pude hablar con FenleLia ahora (código {0}).",
		RecadoSemPainel = "No pude hablar con FenleLia ahora. Seguís conectado a tu cuenta.",
		ServicoNaoInstalado = "El servicio de FenleLia no está instalado en esta máquina. "
			+ "Reinstalá la aplicación.",
		ServicoNaoRespondeu = "El servicio de FenleLia no respondió.",
		InstalacaoIncompleta = "FenleLia está incompleto: falta el archivo {0} en la carpeta del programa. "
			+ "Reinstalá la aplicación."
	};

	public static readonly Textos Ingles = new Textos(TabelaCompleta.Sim)
	{
		Voltar = "Back",
		SuaConta = "Your account",
		EscolherLocal = "Choose location",
		Protegido = "Protected",
		Desprotegido = "Not protected",
		Mudando = "Switching",
		ProtegidoDetalhe = "Your traffic goes through the FenleLia tunnel.",
		DesprotegidoDetalhe = "Your traffic goes out directly, with no protection.",
		MudandoDetalhe = "One moment…",
		Conectar = "Connect",
		Desconectar = "Disconnect",
		EscolherUmLocal = "Choose a location",
		RedeFenleLia = "FenleLia network",
		RedePropriaDoFenleLia = "{0} · FenleLia's own network",
		NLocais = "{0} locations",
		DicaDaBandejaComLocal = "FenleLia VPN — {0}, {1}",
		Baixando = "Download",
		Enviando = "Upload",
		Recebido = "Received",
		Enviado = "Sent",
		UltimaTrocaDeChaves = "Last key exchange: {0}",
		SemPlanoTitulo = "Your account doesn't have an active plan yet.",
		SemPlanoTexto = "You subscribe on our website, in a few minutes.",
		VerOsPlanos = "See the plans",
		AindaNaoFaleiComOServico = "I haven't been able to reach FenleLia yet.",
		ConexaoNaoSeCompletou = "The connection didn't complete. Try again; if it keeps happening, "
			+ "contact support.",
		NaoConseguiDesligar = "I couldn't turn protection off right now. Try again.",
		NaoConseguiDesligarPorque = "I couldn't turn protection off. {0}",
		BuscarCidadeOuPais = "Search city or country",
		Medir = "Measure",
		BuscandoOsLocais = "Looking for locations…",
		NenhumLocalPorAqui = "No locations here.",
		NenhumLocalCom = "No location matching “{0}”.",
		LocaisNaoChegaram = "The locations haven't arrived yet. Come back in a moment.",
		NaoConseguiMedir = "I couldn't measure right now.",
		NaoMedido = "not measured",
		NenhumLocalRespondeu = "No location answered the test.",
		MedidosPeloTunel = "{0} measured — through the tunnel, with the VPN on.",
		ResponderamDeTentados = "{0} of {1} answered.",

		Entrar = "Sign in",
		NovoPorAqui = "New here? Sign in with your email: the account is created right away.",
		SeuEmail = "Your email",
		EmailExemplo = "you@example.com",
		ReceberCodigo = "Get a code",
		MandamosUmCodigo = "We sent a 6-digit code. No password to create or remember.",
		MandamosParaEmail = "We sent a 6-digit code to {0}.",
		CodigoDe6Digitos = "6-digit code",
		UsarOutroEmail = "Use another email",
		DigiteUmEmailValido = "Enter a valid email.",
		DigiteOCodigo = "Enter the code",
		OCodigoTem6Digitos = "The code has 6 digits.",
		NaoConseguiPedirCodigo = "I couldn't request the code right now. Try again.",
		NaoConseguiEntrar = "I couldn't sign you in right now. Try again.",
		Conta = "Account",
		VoceEntrouComo = "You're signed in as",
		Assinatura = "Subscription",
		AssinaturaAtiva = "Active subscription",
		PlanoAnual = "Annual plan",
		PlanoMensal = "Monthly plan",
		ValeAte = "Valid until {0}",
		UsadoOntem = "used yesterday",
		SemAssinaturaAtiva = "No active subscription",
		AssinadoPelaAppStore = "Subscribed through the App Store.",
		AssinadoPeloGooglePlay = "Subscribed through Google Play.",
		AssinadoNoSite = "Subscribed on the FenleLia website.",
		AssinaturaValeTodos = "The subscription covers all your devices at the same time.",
		GerenciarNoSite = "Manage on the website",
		VerOsPlanosNoSite = "See the plans on the website",
		MeusAparelhos = "My devices",
		EsteComputador = "this computer",
		Remover = "Remove",
		NenhumAparelhoAinda = "No devices registered yet. This one joins the list when you connect.",
		NenhumAparelhoSemPlano = "No devices registered. With an active subscription, this computer "
			+ "joins the list on the first connection.",
		NAparelhos = "{0} devices",
		UmAparelho = "1 device",
		DeNDoSeuPlano = "of {0} in your plan",
		SemRegistroDeUso = "no usage on record",
		UsadoHoje = "used today",
		UsadoHaNDias = "used {0} days ago",
		UltimoUsoEm = "last used on {0}",
		NaoConseguiAtualizar = "I couldn't refresh right now. Try again in a moment.",
		RemoverEsteAparelho = "Remove this device?",
		RemoverAparelhoTexto = "It loses access and the slot goes back to your plan. To use it again, just "
			+ "sign in on that device.",
		NaoConseguiRemover = "I couldn't remove it right now. Try again in a moment.",
		Comportamento = "Behaviour",
		AbrirJuntoComWindows = "Start with Windows",
		AbrirJuntoDetalhe = "FenleLia starts in the tray, without opening the window.",
		IdiomaTitulo = "Language",
		IdiomaDetalhe = "Takes effect the next time you open FenleLia.",
		VersaoDoAplicativo = "App version",
		ProtecaoCaiDuranteAtualizacao = "Protection drops for a few seconds during the update.",
		ProcurarAtualizacao = "Check for updates",
		Procurando = "Checking…",
		InstalarAgora = "Install now",
		BaixarVersaoNova = "Download the new version",
		BaixandoVersao = "Downloading version {0}…",
		VersaoProntaParaInstalar = "Version {0} is ready to install.",
		VersaoDisponivel = "Version {0} is available.",
		EmDia = "FenleLia VPN {0} — up to date.",
		PacoteNaoConfere = "The package I downloaded doesn't match. I won't install it.",
		NaoConseguiAbrirInstalador = "I couldn't open the installer.",
		NaoConseguiVerificar = "I couldn't check right now. Try again later.",
		RecarregarConta = "Reload account",
		SairDestaConta = "Sign out",
		SairDaContaTitulo = "Sign out of this account?",
		SairComConexao = "The connection will be turned off and your traffic goes back to leaving unprotected.",
		SairSemConexao = "You'll need the code from your email to sign in again.",
		Ficar = "Stay",
		NaoConseguiDesligarEntaoNaoSai = "I couldn't turn protection off right now, so I didn't sign you out.",
		Cancelar = "Cancel",
		Sair = "Sign out",
		Abrir = "Open",
		AbrirOFenleLia = "Open FenleLia",
		DicaDaBandeja = "FenleLia VPN — {0}",
		ProtecaoCaiu = "Protection dropped{0}. Your internet is going out without FenleLia again.",
		Reconectar = "Reconnect",
		EmCidade = " in {0}",

		CodigoNaoConfere = "That code doesn't match. Check your email and try again.",
		CodigoVenceu = "That code has expired. Ask for a new one.",
		ContaSemAssinatura = "This account has no active subscription.",
		SessaoTerminou = "Your session has ended. Sign in again.",
		LimiteDeAparelhos = "You've used every slot in your plan.",
		ApiNaoRespondeu = "FenleLia didn't answer just now. Try again in a moment.",
		ApiRespostaEstranha = "FenleLia answered in a way this app didn't understand.",
		ApiSemSessao = "FenleLia didn't return the session.",
		ApiErroGenerico = "I couldn't reach FenleLia just now (code {0}).",
		RecadoSemPainel = "I couldn't reach FenleLia just now. You're still signed in to your account.",
		ServicoNaoInstalado = "The FenleLia service isn't installed on this machine. "
			+ "Reinstall the app.",
		ServicoNaoRespondeu = "The FenleLia service didn't answer.",
		InstalacaoIncompleta = "FenleLia is incomplete: the file {0} is missing from the program folder. "
			+ "Reinstall the app."
	};
}
