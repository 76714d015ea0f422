/*
 * Holds a fixed emoji table and offers three services over it: keyword search, shortcode lookup
 * with skin-tone variants, and in-place replacement of typed ":code:" shortcodes and text
 * emoticons. Search and Rank both go through Normalize, so queries and catalog terms are compared
 * after the same folding of case, accents, underscores and hyphens. Replace is meant to run after
 * each insertion, given the full new text; it first checks InsideCode, then takes the shortcode or
 * the emoticon path and builds its result with Swap. ReplaceAtEnd reuses Replace by simulating a
 * typed space. All state is static and read-only, built once at type initialization, and ByCode is
 * derived from All.
 */
using System.Globalization;
using System.Text;

namespace Raltalix.Views;

/// <summary>
/// Code is the shortcode looked up by FromCode and also searched as words (underscores become
/// spaces); Keywords is a space-separated word list; Group is carried along for display and is
/// never read here.
/// </summary>
public sealed record EmojiEntry(string Emoji, string Group, string Code, string Keywords);

// Emoji catalog for the composer: accent- and case-insensitive keyword
// search, ":code:" shortcodes and text emoticons.
public static class EmojiCatalog
{
    /// <summary>
    /// Catalog order matters. Search returns this exact list for an empty query and keeps this
    /// order among equally ranked hits. ByCode keeps the first entry when two codes collide
    /// case-insensitively.
    /// </summary>
    public static readonly IReadOnlyList<EmojiEntry> All = new[]
    {
        new EmojiEntry("😀", "Rostos", "grinning", "sorriso feliz smile happy"),
        new EmojiEntry("😃", "Rostos", "smiley", "sorriso feliz alegre smile happy"),
        new EmojiEntry("😄", "Rostos", "smile", "sorriso feliz risada happy laugh"),
        new EmojiEntry("😁", "Rostos", "grin", "sorriso dentes grin"),
        new EmojiEntry("😆", "Rostos", "laughing", "risada rindo gargalhada laugh xd"),
        new EmojiEntry("😅", "Rostos", "sweat_smile", "suor alivio ufa nervoso relief"),
        new EmojiEntry("😂", "Rostos", "joy", "chorando de rir lagrimas risada laugh tears"),
        new EmojiEntry("🤣", "Rostos", "rofl", "rolando de rir risada laugh"),
        new EmojiEntry("🙂", "Rostos", "slightly_smiling_face", "sorriso leve smile"),
        new EmojiEntry("😉", "Rostos", "wink", "piscada piscando wink"),
        new EmojiEntry("😊", "Rostos", "blush", "corado feliz timido blush happy"),
        new EmojiEntry("😇", "Rostos", "innocent", "anjo inocente angel"),
        new EmojiEntry("🥰", "Rostos", "smiling_face_with_hearts", "apaixonado amor coracoes love"),
        new EmojiEntry("😍", "Rostos", "heart_eyes", "apaixonado olhos de coracao amor love"),
        new EmojiEntry("🤩", "Rostos", "star_struck", "estrelas uau incrivel wow amazing"),
        new EmojiEntry("😘", "Rostos", "kissing_heart", "beijo kiss"),
        new EmojiEntry("😋", "Rostos", "yum", "delicia gostoso yummy"),
        new EmojiEntry("😛", "Rostos", "stuck_out_tongue", "lingua brincadeira tongue"),
        new EmojiEntry("😜", "Rostos", "stuck_out_tongue_winking_eye", "lingua piscando brincadeira crazy"),
        new EmojiEntry("🤪", "Rostos", "zany_face", "maluco doido crazy"),
        new EmojiEntry("🤗", "Rostos", "hugging_face", "abraco hug"),
        new EmojiEntry("🤭", "Rostos", "face_with_hand_over_mouth", "ops risadinha oops"),
        new EmojiEntry("🤫", "Rostos", "shushing_face", "silencio segredo shh secret"),
        new EmojiEntry("🤔", "Rostos", "thinking_face", "pensando duvida hmm think"),
        new EmojiEntry("🤨", "Rostos", "face_with_raised_eyebrow", "desconfiado sobrancelha suspicious"),
        new EmojiEntry("😐", "Rostos", "neutral_face", "neutro serio sem expressao neutral"),
        new EmojiEntry("😑", "Rostos", "expressionless", "sem expressao blank"),
        new EmojiEntry("😶", "Rostos", "no_mouth", "sem palavras mudo speechless"),
        new EmojiEntry("😏", "Rostos", "smirk", "malicioso sorrisinho smirk"),
        new EmojiEntry("🙄", "Rostos", "face_with_rolling_eyes", "revirando os olhos tedio eyeroll"),
        new EmojiEntry("😬", "Rostos", "grimacing", "constrangido careta awkward"),
        new EmojiEntry("😌", "Rostos", "relieved", "aliviado relief calm"),
        new EmojiEntry("😔", "Rostos", "pensive", "pensativo triste sad"),
        new EmojiEntry("😴", "Rostos", "sleeping", "dormindo sono sleep tired"),
        new EmojiEntry("😷", "Rostos", "mask", "doente mascara sick"),
        new EmojiEntry("🤒", "Rostos", "face_with_thermometer", "febre doente sick fever"),
        new EmojiEntry("🤯", "Rostos", "exploding_head", "cabeca explodindo chocado mind blown"),
        new EmojiEntry("🥳", "Rostos", "partying_face", "festa comemoracao party celebrate"),
        new EmojiEntry("😎", "Rostos", "sunglasses", "oculos escuros legal cool"),
        new EmojiEntry("🤓", "Rostos", "nerd_face", "nerd geek"),
        new EmojiEntry("😕", "Rostos", "confused", "confuso confused"),
        new EmojiEntry("😟", "Rostos", "worried", "preocupado worried"),
        new EmojiEntry("🙁", "Rostos", "slightly_frowning_face", "triste chateado sad"),
        new EmojiEntry("😮", "Rostos", "open_mouth", "surpreso boca aberta surprised"),
        new EmojiEntry("😲", "Rostos", "astonished", "espantado chocado shocked"),
        new EmojiEntry("😳", "Rostos", "flushed", "envergonhado vermelho embarrassed"),
        new EmojiEntry("🥺", "Rostos", "pleading_face", "por favor pidao please"),
        new EmojiEntry("😢", "Rostos", "cry", "chorando lagrima triste cry sad"),
        new EmojiEntry("😭", "Rostos", "sob", "chorando muito triste sob"),
        new EmojiEntry("😱", "Rostos", "scream", "grito medo susto scream"),
        new EmojiEntry("😤", "Rostos", "triumph", "bufando frustrado frustrated"),
        new EmojiEntry("😡", "Rostos", "rage", "bravo raiva irritado angry"),
        new EmojiEntry("🤬", "Rostos", "cursing_face", "xingando palavrao furioso swear"),
        new EmojiEntry("💀", "Rostos", "skull", "caveira morto dead"),
        new EmojiEntry("💩", "Rostos", "poop", "coco poop"),
        new EmojiEntry("🤡", "Rostos", "clown_face", "palhaco clown"),
        new EmojiEntry("🤖", "Rostos", "robot_face", "robo ia bot ai"),
        new EmojiEntry("👻", "Rostos", "ghost", "fantasma ghost"),
        new EmojiEntry("👍", "Gestos", "+1", "joinha positivo ok like thumbsup"),
        new EmojiEntry("👎", "Gestos", "-1", "negativo nao dislike thumbsdown"),
        new EmojiEntry("👏", "Gestos", "clap", "palmas aplauso parabens clap"),
        new EmojiEntry("🙌", "Gestos", "raised_hands", "maos para cima viva celebrate hooray"),
        new EmojiEntry("🙏", "Gestos", "pray", "por favor obrigado reza please thanks"),
        new EmojiEntry("🤝", "Gestos", "handshake", "aperto de mao acordo deal"),
        new EmojiEntry("💪", "Gestos", "muscle", "forca braco strong"),
        new EmojiEntry("👀", "Gestos", "eyes", "olhos olhando vendo look"),
        new EmojiEntry("👋", "Gestos", "wave", "tchau oi aceno hello bye"),
        new EmojiEntry("✌\uFE0F", "Gestos", "v", "paz vitoria peace"),
        new EmojiEntry("🤞", "Gestos", "crossed_fingers", "dedos cruzados sorte luck"),
        new EmojiEntry("👌", "Gestos", "ok_hand", "ok perfeito"),
        new EmojiEntry("🤙", "Gestos", "call_me_hand", "me liga beleza shaka"),
        new EmojiEntry("☝\uFE0F", "Gestos", "point_up", "apontando cima atencao"),
        new EmojiEntry("👉", "Gestos", "point_right", "apontando direita"),
        new EmojiEntry("👈", "Gestos", "point_left", "apontando esquerda"),
        new EmojiEntry("👇", "Gestos", "point_down", "apontando baixo"),
        new EmojiEntry("🫡", "Gestos", "saluting_face", "continencia sim senhor salute"),
        new EmojiEntry("🤷", "Gestos", "shrug", "sei la nao sei duvida shrug"),
        new EmojiEntry("🤦", "Gestos", "facepalm", "mao na cara vergonha facepalm"),
        new EmojiEntry("🙋", "Gestos", "raising_hand", "levantando a mao eu pergunta"),
        new EmojiEntry("🙅", "Gestos", "no_good", "nao proibido no"),
        new EmojiEntry("🙆", "Gestos", "ok_woman", "ok certo"),
        new EmojiEntry("✍\uFE0F", "Gestos", "writing_hand", "escrevendo anotar write"),
        new EmojiEntry("🧠", "Gestos", "brain", "cerebro ideia inteligente brain"),
        new EmojiEntry("✅", "Trabalho", "white_check_mark", "feito pronto concluido certo done check"),
        new EmojiEntry("☑\uFE0F", "Trabalho", "ballot_box_with_check", "marcado feito check"),
        new EmojiEntry("✔\uFE0F", "Trabalho", "heavy_check_mark", "certo ok check"),
        new EmojiEntry("❌", "Trabalho", "x", "errado erro cancelado nao wrong"),
        new EmojiEntry("⚠\uFE0F", "Trabalho", "warning", "atencao aviso cuidado warning"),
        new EmojiEntry("🚫", "Trabalho", "no_entry_sign", "proibido bloqueado blocked"),
        new EmojiEntry("⛔", "Trabalho", "no_entry", "parado bloqueado stop"),
        new EmojiEntry("🚧", "Trabalho", "construction", "em obras em andamento wip"),
        new EmojiEntry("🚀", "Trabalho", "rocket", "foguete lancamento deploy release launch"),
        new EmojiEntry("🎯", "Trabalho", "dart", "alvo meta objetivo target goal"),
        new EmojiEntry("📌", "Trabalho", "pushpin", "fixado alfinete pin"),
        new EmojiEntry("📍", "Trabalho", "round_pushpin", "local lugar pin"),
        new EmojiEntry("📎", "Trabalho", "paperclip", "clipe anexo attachment"),
        new EmojiEntry("📝", "Trabalho", "memo", "anotacao nota documento note"),
        new EmojiEntry("📋", "Trabalho", "clipboard", "prancheta lista checklist"),
        new EmojiEntry("📅", "Trabalho", "date", "calendario data prazo calendar"),
        new EmojiEntry("🗓\uFE0F", "Trabalho", "spiral_calendar_pad", "agenda calendario"),
        new EmojiEntry("⏰", "Trabalho", "alarm_clock", "alarme despertador lembrete alarm"),
        new EmojiEntry("⏳", "Trabalho", "hourglass_flowing_sand", "ampulheta esperando aguardando waiting"),
        new EmojiEntry("⌛", "Trabalho", "hourglass", "ampulheta tempo"),
        new EmojiEntry("🕒", "Trabalho", "clock3", "relogio hora time"),
        new EmojiEntry("🔥", "Trabalho", "fire", "fogo urgente quente hot urgent"),
        new EmojiEntry("💡", "Trabalho", "bulb", "ideia lampada idea"),
        new EmojiEntry("🐛", "Trabalho", "bug", "bug inseto erro defeito"),
        new EmojiEntry("🔧", "Trabalho", "wrench", "chave conserto ajuste fix"),
        new EmojiEntry("🔨", "Trabalho", "hammer", "martelo construir build"),
        new EmojiEntry("🛠\uFE0F", "Trabalho", "hammer_and_wrench", "ferramentas manutencao tools"),
        new EmojiEntry("⚙\uFE0F", "Trabalho", "gear", "engrenagem configuracao settings"),
        new EmojiEntry("🔒", "Trabalho", "lock", "cadeado seguro bloqueado lock"),
        new EmojiEntry("🔓", "Trabalho", "unlock", "aberto desbloqueado unlock"),
        new EmojiEntry("🔑", "Trabalho", "key", "chave senha acesso key"),
        new EmojiEntry("📊", "Trabalho", "bar_chart", "grafico relatorio chart"),
        new EmojiEntry("📈", "Trabalho", "chart_with_upwards_trend", "subindo crescimento up growth"),
        new EmojiEntry("📉", "Trabalho", "chart_with_downwards_trend", "caindo queda down"),
        new EmojiEntry("💰", "Trabalho", "moneybag", "dinheiro grana money"),
        new EmojiEntry("💸", "Trabalho", "money_with_wings", "gasto dinheiro voando spend"),
        new EmojiEntry("💳", "Trabalho", "credit_card", "cartao pagamento card"),
        new EmojiEntry("📦", "Trabalho", "package", "pacote entrega caixa package"),
        new EmojiEntry("🏁", "Trabalho", "checkered_flag", "chegada fim terminado finish"),
        new EmojiEntry("📧", "Trabalho", "email", "email correio mail"),
        new EmojiEntry("📞", "Trabalho", "telephone_receiver", "telefone ligacao call phone"),
        new EmojiEntry("💻", "Trabalho", "computer", "computador notebook laptop"),
        new EmojiEntry("📱", "Trabalho", "iphone", "celular telefone mobile phone"),
        new EmojiEntry("🖥\uFE0F", "Trabalho", "desktop_computer", "computador monitor desktop"),
        new EmojiEntry("🔍", "Trabalho", "mag", "lupa busca procurar search"),
        new EmojiEntry("🔗", "Trabalho", "link", "link corrente url"),
        new EmojiEntry("🗑\uFE0F", "Trabalho", "wastebasket", "lixo lixeira apagar trash delete"),
        new EmojiEntry("📚", "Trabalho", "books", "livros estudo books"),
        new EmojiEntry("🧪", "Trabalho", "test_tube", "teste experimento test"),
        new EmojiEntry("🚨", "Trabalho", "rotating_light", "sirene alerta emergencia alert"),
        new EmojiEntry("☕", "Trabalho", "coffee", "cafe pausa coffee"),
        new EmojiEntry("🍕", "Trabalho", "pizza", "pizza comida food"),
        new EmojiEntry("🍺", "Trabalho", "beer", "cerveja happy hour beer"),
        new EmojiEntry("❤\uFE0F", "Símbolos", "heart", "coracao amor vermelho love heart"),
        new EmojiEntry("🧡", "Símbolos", "orange_heart", "coracao laranja"),
        new EmojiEntry("💛", "Símbolos", "yellow_heart", "coracao amarelo"),
        new EmojiEntry("💚", "Símbolos", "green_heart", "coracao verde"),
        new EmojiEntry("💙", "Símbolos", "blue_heart", "coracao azul"),
        new EmojiEntry("💜", "Símbolos", "purple_heart", "coracao roxo"),
        new EmojiEntry("🖤", "Símbolos", "black_heart", "coracao preto"),
        new EmojiEntry("💔", "Símbolos", "broken_heart", "coracao partido triste heartbreak"),
        new EmojiEntry("⭐", "Símbolos", "star", "estrela favorito star"),
        new EmojiEntry("🌟", "Símbolos", "star2", "estrela brilhante destaque"),
        new EmojiEntry("✨", "Símbolos", "sparkles", "brilho novo magia sparkles new"),
        new EmojiEntry("⚡", "Símbolos", "zap", "raio rapido energia fast"),
        new EmojiEntry("🎉", "Símbolos", "tada", "festa comemoracao parabens party celebrate"),
        new EmojiEntry("🎊", "Símbolos", "confetti_ball", "confete festa"),
        new EmojiEntry("🎁", "Símbolos", "gift", "presente gift"),
        new EmojiEntry("🏆", "Símbolos", "trophy", "trofeu vitoria campeao trophy win"),
        new EmojiEntry("🥇", "Símbolos", "first_place_medal", "medalha ouro primeiro lugar"),
        new EmojiEntry("💯", "Símbolos", "100", "cem perfeito nota maxima perfect"),
        new EmojiEntry("❓", "Símbolos", "question", "pergunta duvida question"),
        new EmojiEntry("❗", "Símbolos", "exclamation", "exclamacao importante important"),
        new EmojiEntry("‼\uFE0F", "Símbolos", "bangbang", "muito importante urgente"),
        new EmojiEntry("➡\uFE0F", "Símbolos", "arrow_right", "seta direita proximo next"),
        new EmojiEntry("⬅\uFE0F", "Símbolos", "arrow_left", "seta esquerda voltar back"),
        new EmojiEntry("⬆\uFE0F", "Símbolos", "arrow_up", "seta cima subir up"),
        new EmojiEntry("⬇\uFE0F", "Símbolos", "arrow_down", "seta baixo descer down"),
        new EmojiEntry("🔄", "Símbolos", "arrows_counterclockwise", "atualizar repetir refresh"),
        new EmojiEntry("🔴", "Símbolos", "red_circle", "vermelho bola alta prioridade red"),
        new EmojiEntry("🟠", "Símbolos", "large_orange_circle", "laranja bola orange"),
        new EmojiEntry("🟡", "Símbolos", "large_yellow_circle", "amarelo bola media yellow"),
        new EmojiEntry("🟢", "Símbolos", "large_green_circle", "verde bola ok baixa green"),
        new EmojiEntry("🔵", "Símbolos", "large_blue_circle", "azul bola blue"),
        new EmojiEntry("🟣", "Símbolos", "large_purple_circle", "roxo bola purple"),
        new EmojiEntry("⚪", "Símbolos", "white_circle", "branco bola white"),
        new EmojiEntry("⚫", "Símbolos", "black_circle", "preto bola black"),
        new EmojiEntry("🆕", "Símbolos", "new", "novo new"),
        new EmojiEntry("🆗", "Símbolos", "ok", "ok"),
        new EmojiEntry("🆘", "Símbolos", "sos", "socorro ajuda help"),
        new EmojiEntry("☀\uFE0F", "Símbolos", "sunny", "sol dia sun"),
        new EmojiEntry("🌙", "Símbolos", "crescent_moon", "lua noite moon"),
        new EmojiEntry("🌧\uFE0F", "Símbolos", "rain_cloud", "chuva rain"),
        new EmojiEntry("🌈", "Símbolos", "rainbow", "arco iris rainbow"),
        new EmojiEntry("🇧🇷", "Símbolos", "flag-br", "brasil bandeira brazil"),
    };

    // Text emoticons, replaced when a whitespace is typed after them.
    public static readonly IReadOnlyDictionary<string, string> Emoticons = new Dictionary<string, string>(StringComparer.Ordinal)
    {
        [":)"] = "🙂", [":-)"] = "🙂", ["=)"] = "🙂",
        [":D"] = "😄", [":-D"] = "😄", ["=D"] = "😄",
        ["xD"] = "😆", ["XD"] = "😆",
        [";)"] = "😉", [";-)"] = "😉",
        [":("] = "🙁", [":-("] = "🙁", ["=("] = "🙁",
        [":'("] = "😢",
        [":P"] = "😛", [":p"] = "😛", [":-P"] = "😛", [":-p"] = "😛",
        [":O"] = "😮", [":o"] = "😮", [":-O"] = "😮",
        [":|"] = "😐", [":-|"] = "😐",
        [":/"] = "😕", [":-/"] = "😕",
        [":*"] = "😘", [":-*"] = "😘",
        ["<3"] = "❤\uFE0F", ["</3"] = "💔",
        ["(y)"] = "👍", ["(n)"] = "👎",
        ["B)"] = "😎", ["8)"] = "😎",
        ["^^"] = "😊", ["^_^"] = "😊",
        [">:("] = "😠",
        ["o/"] = "👋",
    };

    // Emoji that accept a skin tone modifier.
    private static readonly HashSet<string> Toned = new(StringComparer.Ordinal)
    {
        "\U0001F44D", "\U0001F44E", "\U0001F44F", "\U0001F64C", "\U0001F64F",
        "\U0001F4AA", "\U0001F44B", "✌\uFE0F", "\U0001f91e", "\U0001F44C", "\U0001F919",
        "☝\uFE0F", "\U0001F449", "\U0001F448", "\U0001F447", "\U0001F937",
        "\U0001F926", "\U0001F64B", "\U0001F645", "\U0001F646", "✍\uFE0F",
    };

    /// <summary>
    /// Index 0 is empty, so tone 0 means "no modifier". Indices 1 to 5 are the only values WithTone
    /// accepts.
    /// </summary>
    private static readonly string[] ToneModifiers =
        { "", "\U0001F3FB", "\U0001F3FC", "\U0001F3FD", "\U0001F3FE", "\U0001F3FF" };

    /// <summary>
    /// Exact ordinal membership, so an emoji that already carries a tone modifier, or lacks the
    /// trailing U+FE0F that its set entry has, reports false.
    /// </summary>
    public static bool HasTones(string emoji) => Toned.Contains(emoji);

    public static string WithTone(string emoji, int tone)
    {
        // An out-of-range tone, or an emoji outside Toned, comes back unchanged rather than
        // throwing. This covers an already toned emoji too, since it is not in the set.
        if (tone < 1 || tone > 5 || !Toned.Contains(emoji)) return emoji;
        return emoji.TrimEnd('\uFE0F') + ToneModifiers[tone];
    }

    /// <summary>
    /// This must stay below All, because static field initializers run in declaration order and All
    /// would still be null here otherwise. Grouping case-insensitively and taking g.First() keeps
    /// the earliest catalog entry for a duplicate code instead of letting ToDictionary throw.
    /// </summary>
    private static readonly Dictionary<string, string> ByCode = All
        .GroupBy(e => e.Code, StringComparer.OrdinalIgnoreCase)
        .ToDictionary(g => g.Key, g => g.First().Emoji, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Case-insensitive, so "FIRE" and "fire" both give 🔥. An unknown code gives null, which
    /// Replace treats as "no replacement".
    /// </summary>
    public static string? FromCode(string code) => ByCode.GetValueOrDefault(code);

    // --- matching -----------------------------------------------------

    public static IReadOnlyList<EmojiEntry> Search(string query)
    {
        // The query is folded the same way as catalog terms, so "Coração" becomes "coracao" and
        // "sweat_smile" becomes the two words "sweat" and "smile". Extra spaces produce no empty
        // words.
        var words = Normalize(query).Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // A blank, whitespace-only, or all-accent-mark query returns the whole catalog in its
        // original order.
        if (words.Length == 0)
            return All;

        // Each entry's searchable terms are its code words plus its keywords, each normalized. An
        // entry matches only when every query word is a substring of at least one term, so "cora
        // azu" finds blue_heart through "coracao" and "azul". Terms are rebuilt on every call.
        // OrderBy is stable, so ties keep catalog order.
        return All
            .Select(e => (entry: e, terms: (e.Code.Replace('_', ' ') + " " + e.Keywords).Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(Normalize).ToArray()))
            .Where(x => words.All(w => x.terms.Any(t => t.Contains(w, StringComparison.Ordinal))))
            .OrderBy(x => Rank(x.entry.Code, words, x.terms))
            .Select(x => x.entry)
            .ToList();
    }

    /// <summary>
    /// Lower is better. 0 means the code itself starts with the first query word, 1 means every
    /// word is a prefix of some term, and 2 means the words match only in the middle of terms.
    /// </summary>
    private static int Rank(string code, string[] words, string[] terms)
    {
        // Only the first word is checked against the code. For the query "heart", both heart and
        // heart_eyes ("heart eyes") rank 0, while orange_heart ranks 1 through its term "heart".
        if (Normalize(code).StartsWith(words[0], StringComparison.Ordinal)) return 0;
        // For example, "ampul" is a prefix of "ampulheta", so hourglass gets 1. "pulheta" only
        // matches inside that word, so it falls to 2.
        if (words.All(w => terms.Any(t => t.StartsWith(w, StringComparison.Ordinal)))) return 1;
        return 2;
    }

    // --- insertion ----------------------------------------------------

    // Checks the text just inserted at `start`: a closing ":" turns a
    // ":code:" shortcode into its emoji, and typed whitespace turns a
    // preceding text emoticon into its emoji. Returns null when nothing
    // is replaced.
    public static TextEdit? Replace(string text, int start, string inserted)
    {
        // A null text is handled like an empty one, and the bounds check below then rejects it.
        text ??= "";
        // start must leave at least one character before the insertion, since both replacement
        // kinds need something to the left. The inserted run must also fit inside text.
        if (start <= 0 || string.IsNullOrEmpty(inserted) || start + inserted.Length > text.Length)
            return null;
        // The caller's claim is verified: text must really contain `inserted` at `start`.
        // Otherwise nothing is touched.
        if (string.CompareOrdinal(text, start, inserted, 0, inserted.Length) != 0)
            return null;
        // Only the text before the insertion is inspected, so a shortcode or emoticon typed inside
        // a fenced block or inline code is left as typed.
        if (InsideCode(text, start))
            return null;
        // The just-typed colon is at text[start], so the opening colon is searched for from start
        // - 1 backwards.
        if (inserted == ":")
        {
            // LastIndexOf with a start index searches backwards from that index inclusive, so this
            // finds the nearest colon before the closing one.
            var start2 = text.LastIndexOf(':', start - 1);
            // Rejected cases: no opening colon; "::" with nothing between the colons; and an
            // opening colon glued to a preceding non-space character. The last rule keeps things
            // like "10:30:" or "a:b:" from being read as shortcodes.
            if (start2 < 0 || start2 >= start - 1 || (start2 > 0 && !char.IsWhiteSpace(text[start2 - 1])))
                return null;
            // For "oi :fire:" with the closing colon at start = 8, start2 is 3 and the code is
            // "fire".
            var code = text[(start2 + 1)..start];
            // The allowed characters cover codes such as "+1", "-1", "flag-br" and "sweat_smile".
            // A space between the colons rejects the match, so a stray earlier colon cannot
            // swallow several words.
            if (code.Any(c => !char.IsLetterOrDigit(c) && c != '+' && c != '-' && c != '_')
                || FromCode(code) is not { } toCode)
                return null;
            // Both colons and the code are replaced by the emoji.
            return Swap(text, start2, start + 1, toCode, "");
        }
        // A text emoticon closed by typed whitespace.
        if (inserted.Length > 2 || !inserted.All(char.IsWhiteSpace))
            return null;
        // Scans back to the previous whitespace or the start of text to find the token just
        // finished. If the character before the whitespace is itself whitespace, the token is
        // empty and no emoticon matches.
        var from = start;
        // Only whitespace separates tokens, so punctuation glued to an emoticon, as in "ok:)",
        // makes the token "ok:)" and prevents a match.
        while (from > 0 && !char.IsWhiteSpace(text[from - 1]))
            from--;
        // The lookup is ordinal and case-sensitive: ":D" converts but ":d" does not. Only one- or
        // two-character whitespace insertions reach here, such as a space or "\r\n". For "ok :) "
        // with start = 5, from is 3 and ":)" becomes "ok 🙂 ".
        if (!Emoticons.TryGetValue(text[from..start], out var toEmoji))
            return null;
        // The typed whitespace stays after the emoji.
        return Swap(text, from, start + inserted.Length, toEmoji, inserted);
    }

    // Replaces an emoticon at the end of `text` as if a space had been
    // typed after it.
    public static string ReplaceAtEnd(string text)
    {
        // Empty or null text makes Replace see start = 0 and return null, so "" is returned.
        text ??= "";
        // A space is appended and reported as the inserted text at the old end, which drives
        // Replace down its emoticon path exactly as if the user had typed it.
        var edit = Replace(text + " ", text.Length, " ");
        // On success the simulated space is the last character of the edited text, so trimming one
        // character removes exactly it; the edit's caret is discarded. Without a match the
        // original text is returned unchanged.
        return edit is { } e ? e.Text[..^1] : text;
    }

    /// <summary>
    /// Replaces text[from..to] with the emoji followed by `keep`, and places the caret just after
    /// them. This is used both for shortcodes, where keep is empty, and for emoticons, where keep
    /// is the typed whitespace.
    /// </summary>
    private static TextEdit Swap(string text, int from, int to, string emoji, string keep)
    {
        // The caret is counted in UTF-16 units, and many emoji take two. In "oi :fire:", from = 3
        // and 🔥 has length 2, so the caret is 5, right after the emoji in "oi 🔥".
        var caret = from + emoji.Length + keep.Length;
        // Both position arguments get the same caret value, so the edit carries a collapsed
        // position right after the inserted emoji and kept whitespace.
        return new TextEdit(text[..from] + emoji + keep + text[to..], caret, caret);
    }

    // An odd number of lines starting with ``` before the caret means
    // inside a code block; otherwise an odd number of backticks on the
    // current line means inside inline code.
    private static bool InsideCode(string text, int caret)
    {
        // Only text before the caret counts, so closing fences or backticks typed later do not
        // affect the result.
        var head = text[..caret];
        // A fence line may be indented and carry a language tag after the backticks. The caret's
        // own line is counted too, so typing on a line that opens a fence counts as inside.
        var fences = head.Split('\n').Count(l => l.TrimStart().StartsWith("```", StringComparison.Ordinal));
        // An odd count means the last fence opened a block that has not been closed yet. For
        // example, "```cs", then code, then "```" gives 2, which is outside.
        if (fences % 2 == 1) return true;
        // LastIndexOf returns -1 when there is no newline, so lineStart becomes 0 and the whole
        // head is the current line.
        var lineStart = head.LastIndexOf('\n') + 1;
        // For example, "use `a :)" has one backtick, so it is inside inline code, while "`a` :)"
        // has two and is outside. Backticks on earlier lines are ignored.
        return head[lineStart..].Count(c => c == '`') % 2 == 1;
    }

    private static string Normalize(string text)
    {
        // Null, empty and whitespace-only input all fold to "", which Search treats as "no words".
        if (string.IsNullOrWhiteSpace(text)) return "";
        // Trim runs before hyphens and underscores are turned into spaces, so a result can still
        // start or end with a space: "-1" becomes " 1". Search splits queries with
        // RemoveEmptyEntries, and term matching uses Contains, so this does not block matches.
        // FormD splits accented letters into a base letter plus combining marks.
        var decomposed = text.Trim().ToLowerInvariant().Normalize(NormalizationForm.FormD);
        var sb = new StringBuilder(decomposed.Length);
        foreach (var c in decomposed)
        {
            // Dropping the combining marks strips the accents, so "ç" and "ã" fold to "c" and "a".
            if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark) continue;
            // This lets "sweat_smile" and "flag-br" match queries written with spaces. A
            // hyphenated code stays a single term containing an inner space, such as "flag br",
            // which "flag" and "br" still match as substrings.
            sb.Append(c is '_' or '-' ? ' ' : c);
        }
        return sb.ToString();
    }
}
