/*
 * Splits a character stream into tokens for the match selector parser, and supplies a resolver
 * that only has identifiers given a position. NextToken drives each token. It marks a token start
 * on the ICharStream and runs the fixed-literal matcher chain, jjMoveStringLiteralDfa0_0 through
 * Dfa6_0, which always ends in jjMoveNfa_0 to try the pattern-based kinds. It then backs the
 * stream up to the longest match and either builds a Token with jjFillToken or skips the match and
 * loops. The matchers share curChar, jjmatchedKind and jjmatchedPos as the running best match, and
 * the pattern matcher keeps its live states in jjstateSet, using jjrounds and jjround so that no
 * state is queued twice in one step. MinimalResolver is a separate IResolver that asks the
 * position assigner to place an identifier and returns that identifier unchanged.
 */
namespace IBM.XMS.Match.Selector.Impl
{
    /** Token Manager. */
    internal class MatchParserImplTokenManager : MatchParserImplConstants
    {
	    /// <summary>
	    /// Every matcher reads forward and rewinds through this one stream, so its position must
	    /// sit just past the chosen token before NextToken returns.
	    /// </summary>
	    private ICharStream inputStream;

        /// <summary>
        /// Holds the character most recently read. Each matcher step overwrites it, and the pattern
        /// matcher and the error path both read it after the literal steps have run.
        /// </summary>
        protected internal char curChar;

        /** Lexer state. */
        internal int curLexState;
        /** Lexer state. */
        internal int defaultLexState;

        /// <summary>
        /// Next write index into jjstateSet for the states that will handle the following
        /// character; it alternates between the half starting at 0 and the half starting at 47.
        /// </summary>
        internal int jjnewStateCnt;
        /// <summary>
        /// Stamp of the current pattern-matcher step; jjrounds[s] equal to this means state s is
        /// already queued for the next character.
        /// </summary>
        internal int jjround;
        /// <summary>
        /// Zero-based index, from the token start, of the last character of the best match so far;
        /// for example, 1 means a two-character match.
        /// </summary>
        internal int jjmatchedPos;
        /// <summary>
        /// Kind of the best match so far, with Int32.MaxValue meaning none yet. Among matches of
        /// equal length, the lower kind number is kept.
        /// </summary>
        internal int jjmatchedKind;

        /** Constructor. */
        public MatchParserImplTokenManager(ICharStream stream)
        {
            inputStream = stream;
        }

        /** Constructor. */
        public MatchParserImplTokenManager(ICharStream stream, int lexState)
            : this(stream)
        {
			// SwitchTo throws for any state other than 0, so this constructor fails for every
			// other lexState after the stream has already been stored.
			this.SwitchTo(lexState);
		}

        /// <summary>
        /// Each read consumes input. The loop repeats only for kinds that jjtoToken leaves out, so
        /// a run of skipped characters costs one loop pass per match rather than a return to the
        /// caller.
        /// </summary>
        public virtual Token NextToken
        {
            get
            {
                Token matchedToken;
                int curPos = 0;

                for (; ; )
                {
                    try
                    {
                        // BeginToken marks where the new token's image and begin position start;
                        // an IOException here means no character is left for a new token.
                        curChar = inputStream.BeginToken();
                    }
                    catch (System.IO.IOException)
                    {
                        // At end of input, a token of kind 0 is built from the stream's current
                        // positions; the parser can rely on seeing it at every end of input.
                        jjmatchedKind = 0;
                        matchedToken = jjFillToken();
                        return matchedToken;
                    }

                    // The sentinel must be reset per token, or a kind left over from the previous
                    // token would look like a match.
                    jjmatchedKind = System.Int32.MaxValue;
                    jjmatchedPos = 0;
                    // curPos comes back as the number of characters the matchers read from the
                    // token start, which can exceed the match length.
                    curPos = jjMoveStringLiteralDfa0_0();
                    if (jjmatchedKind != System.Int32.MaxValue)
                    {
                        // Rewinds the characters read past the match. Example: 5 characters read
                        // with jjmatchedPos 2 (a three-character match) gives Backup(5 - 2 - 1) =
                        // 2.
                        if (jjmatchedPos + 1 < curPos)
                            inputStream.Backup(curPos - jjmatchedPos - 1);
                        // jjmatchedKind >> 6 picks the 64-bit word and jjmatchedKind & 0x3F the
                        // bit. Kind 14 reads bit 14 of 0x58fff83fff, which is clear, so it is
                        // skipped; kind 12 reads bit 12, which is set, so it becomes a token.
                        if ((jjtoToken[jjmatchedKind >> 6] & (1L << (jjmatchedKind & 0x3F))) != 0L)
                        {
                            matchedToken = jjFillToken();
                            return matchedToken;
                        }
                        // A skipped match is discarded and scanning restarts at the character
                        // after it.
                        continue;
                    }
                    // No kind matched at all. The error position starts at the stream's end line
                    // and column and is adjusted below.
                    int error_line = inputStream.EndLine;
                    int error_column = inputStream.EndColumn;
                    string error_after = null;
                    bool EOFSeen = false;
                    try
                    {
                        // Reads ahead one character and puts it back only to learn whether input
                        // has ended; the stream position is unchanged on success.
                        inputStream.ReadChar();
                        inputStream.Backup(1);
                    }
                    catch (System.IO.IOException)
                    {
                        EOFSeen = true;
                        // The text read so far is reported only when more than one character was
                        // read; otherwise the empty literal is used.
                        error_after = curPos <= 1 ? "" : inputStream.GetImage();
                        // When the offending character is a line break, the error is placed at
                        // column 0 of the following line; any other character moves the column one
                        // step right.
                        if (curChar == '\n' || curChar == '\r')
                        {
                            error_line++;
                            error_column = 0;
                        }
                        else
                            error_column++;
                    }
                    if (!EOFSeen)
                    {
                        // Moves back one further character before taking the image, on the path
                        // where input has not ended.
                        inputStream.Backup(1);
                        error_after = curPos <= 1 ? "" : inputStream.GetImage();
                    }

                    // EOFSeen tells the error whether input ran out, and curChar carries the
                    // character that no kind could start with; the final argument is the fixed
                    // code 0.
                    throw new TokenMgrError(EOFSeen, curLexState, error_line, error_column, error_after, curChar, 0);
                }
            }
        }

        /// <summary>
        /// Dispatches on the first character. Single-character kinds are set here as a provisional
        /// match, and the pattern matcher still runs from position 0 so that a longer pattern can
        /// replace them. Characters that only begin longer literals set a bit mask of the kinds
        /// still possible, where bit k stands for kind k; for example, 0x180000 keeps kinds 19 and
        /// 20 alive. Upper- and lower-case ASCII forms of a letter pass the same mask, so these
        /// literals match regardless of case.
        /// </summary>
        private int jjMoveStringLiteralDfa0_0()
        {
            switch (curChar)
            {
                // Kinds 14 to 18, set in this group, are the ones whose jjtoToken bits are clear,
                // so NextToken discards them.
                case (char)9:
                    jjmatchedKind = 15;
                    return jjMoveNfa_0(0, 0);
                case (char)10:
                    jjmatchedKind = 16;
                    return jjMoveNfa_0(0, 0);
                case (char)12:
                    jjmatchedKind = 18;
                    return jjMoveNfa_0(0, 0);
                case (char)13:
                    jjmatchedKind = 17;
                    return jjMoveNfa_0(0, 0);
                case (char)32:
                    jjmatchedKind = 14;
                    return jjMoveNfa_0(0, 0);
                case (char)40:
                    jjmatchedKind = 11;
                    return jjMoveNfa_0(0, 0);
                case (char)41:
                    jjmatchedKind = 12;
                    return jjMoveNfa_0(0, 0);
                case (char)42:
                    jjmatchedKind = 9;
                    return jjMoveNfa_0(0, 0);
                case (char)43:
                    jjmatchedKind = 7;
                    return jjMoveNfa_0(0, 0);
                case (char)44:
                    jjmatchedKind = 13;
                    return jjMoveNfa_0(0, 0);
                case (char)45:
                    jjmatchedKind = 8;
                    return jjMoveNfa_0(0, 0);
                case (char)47:
                    jjmatchedKind = 10;
                    return jjMoveNfa_0(0, 0);
                case (char)60:
                    // Kind 1 stands as a one-character match, while mask 0x28 (bits 3 and 5) keeps
                    // two two-character kinds open for the next character.
                    jjmatchedKind = 1;
                    return jjMoveStringLiteralDfa1_0(0x28);
                case (char)61:
                    jjmatchedKind = 6;
                    return jjMoveNfa_0(0, 0);
                case (char)62:
                    jjmatchedKind = 2;
                    // Mask 0x10 leaves only kind 4 open after kind 2.
                    return jjMoveStringLiteralDfa1_0(0x10);
                case (char)65:
                    // Letters set no kind yet; only the mask of candidate literals is passed on.
                    return jjMoveStringLiteralDfa1_0(0x2000000);
                case (char)66:
                    return jjMoveStringLiteralDfa1_0(0x200000);
                case (char)69:
                    return jjMoveStringLiteralDfa1_0(0x800000);
                case (char)70:
                    return jjMoveStringLiteralDfa1_0(0x20000000);
                case (char)73:
                    return jjMoveStringLiteralDfa1_0(0x180000);
                case (char)76:
                    return jjMoveStringLiteralDfa1_0(0x400000);
                case (char)78:
                    return jjMoveStringLiteralDfa1_0(0xc000000);
                case (char)79:
                    return jjMoveStringLiteralDfa1_0(0x1000000);
                case (char)84:
                    return jjMoveStringLiteralDfa1_0(0x10000000);
                case (char)97:
                    return jjMoveStringLiteralDfa1_0(0x2000000);
                case (char)98:
                    return jjMoveStringLiteralDfa1_0(0x200000);
                case (char)101:
                    return jjMoveStringLiteralDfa1_0(0x800000);
                case (char)102:
                    return jjMoveStringLiteralDfa1_0(0x20000000);
                case (char)105:
                    return jjMoveStringLiteralDfa1_0(0x180000);
                case (char)108:
                    return jjMoveStringLiteralDfa1_0(0x400000);
                case (char)110:
                    return jjMoveStringLiteralDfa1_0(0xc000000);
                case (char)111:
                    return jjMoveStringLiteralDfa1_0(0x1000000);
                case (char)116:
                    return jjMoveStringLiteralDfa1_0(0x10000000);
                default:
                    // A character that begins no literal goes straight to the pattern matcher with
                    // nothing matched.
                    return jjMoveNfa_0(0, 0);
            }
        }
        /// <summary>
        /// Handles the second character. If input ends, the pattern matcher rescans from position
        /// 0, so only the first character's result can stand. Example: the first-character mask
        /// 0x28 followed by the character 61 tests bit 3 (0x8), which is set, so kind 3 ends at
        /// position 1.
        /// </summary>
        private int jjMoveStringLiteralDfa1_0(long active0)
        {
            try { curChar = inputStream.ReadChar(); }
            catch (System.IO.IOException)
            {
                return jjMoveNfa_0(0, 0);
            }
            switch (curChar)
            {
                case (char)61:
                    // Masks arriving here come from distinct first characters, so at most one of
                    // these two tests can succeed.
                    if ((active0 & 0x8L) != 0L)
                    {
                        jjmatchedKind = 3;
                        jjmatchedPos = 1;
                    }
                    else if ((active0 & 0x10L) != 0L)
                    {
                        jjmatchedKind = 4;
                        jjmatchedPos = 1;
                    }
                    break;
                case (char)62:
                    if ((active0 & 0x20L) != 0L)
                    {
                        jjmatchedKind = 5;
                        jjmatchedPos = 1;
                    }
                    break;
                case (char)65:
                    return jjMoveStringLiteralDfa2_0(active0, 0x20000000L);
                case (char)69:
                    return jjMoveStringLiteralDfa2_0(active0, 0x200000L);
                case (char)73:
                    return jjMoveStringLiteralDfa2_0(active0, 0x400000L);
                case (char)78:
                    // Kind 20 is recorded as a complete two-character match, but the chain
                    // continues with 0x2000000. From mask 0x180000, bit 20 is set, so kind 20
                    // holds; Dfa2 then finds 0x2000000 & 0x180000 = 0 and hands over at position
                    // 1.
                    if ((active0 & 0x100000L) != 0L)
                    {
                        jjmatchedKind = 20;
                        jjmatchedPos = 1;
                    }
                    return jjMoveStringLiteralDfa2_0(active0, 0x2000000L);
                case (char)79:
                    return jjMoveStringLiteralDfa2_0(active0, 0x4000000L);
                case (char)82:
                    if ((active0 & 0x1000000L) != 0L)
                    {
                        jjmatchedKind = 24;
                        jjmatchedPos = 1;
                    }
                    return jjMoveStringLiteralDfa2_0(active0, 0x10000000L);
                case (char)83:
                    if ((active0 & 0x80000L) != 0L)
                    {
                        jjmatchedKind = 19;
                        jjmatchedPos = 1;
                    }
                    return jjMoveStringLiteralDfa2_0(active0, 0x800000L);
                case (char)85:
                    return jjMoveStringLiteralDfa2_0(active0, 0x8000000L);
                case (char)97:
                    return jjMoveStringLiteralDfa2_0(active0, 0x20000000L);
                case (char)101:
                    return jjMoveStringLiteralDfa2_0(active0, 0x200000L);
                case (char)105:
                    return jjMoveStringLiteralDfa2_0(active0, 0x400000L);
                case (char)110:
                    if ((active0 & 0x100000L) != 0L)
                    {
                        jjmatchedKind = 20;
                        jjmatchedPos = 1;
                    }
                    return jjMoveStringLiteralDfa2_0(active0, 0x2000000L);
                case (char)111:
                    return jjMoveStringLiteralDfa2_0(active0, 0x4000000L);
                case (char)114:
                    if ((active0 & 0x1000000L) != 0L)
                    {
                        jjmatchedKind = 24;
                        jjmatchedPos = 1;
                    }
                    return jjMoveStringLiteralDfa2_0(active0, 0x10000000L);
                case (char)115:
                    if ((active0 & 0x80000L) != 0L)
                    {
                        jjmatchedKind = 19;
                        jjmatchedPos = 1;
                    }
                    return jjMoveStringLiteralDfa2_0(active0, 0x800000L);
                case (char)117:
                    return jjMoveStringLiteralDfa2_0(active0, 0x8000000L);
                default:
                    break;
            }
            // No literal continues with this character, so the pattern matcher takes over having
            // seen positions 0 and 1.
            return jjMoveNfa_0(0, 1);
        }
        /// <summary>
        /// Each later step intersects the candidates from the previous character (old0) with those
        /// the newest character allows. When none survive, the pattern matcher starts with the
        /// previous position as the farthest one read.
        /// </summary>
        private int jjMoveStringLiteralDfa2_0(long old0, long active0)
        {
            // Example: old0 0x180000 and active0 0x2000000 intersect to 0, so jjMoveNfa_0(0, 1)
            // runs before any further read.
            if (((active0 &= old0)) == 0L)
                return jjMoveNfa_0(0, 1);
            try { curChar = inputStream.ReadChar(); }
            catch (System.IO.IOException)
            {
                return jjMoveNfa_0(0, 1);
            }
            switch (curChar)
            {
                case (char)67:
                    return jjMoveStringLiteralDfa3_0(active0, 0x800000L);
                case (char)68:
                    if ((active0 & 0x2000000L) != 0L)
                    {
                        jjmatchedKind = 25;
                        jjmatchedPos = 2;
                    }
                    break;
                case (char)75:
                    return jjMoveStringLiteralDfa3_0(active0, 0x400000L);
                case (char)76:
                    // Mask 0x28000000 keeps kinds 27 and 29 open together; the next character
                    // separates them.
                    return jjMoveStringLiteralDfa3_0(active0, 0x28000000L);
                case (char)84:
                    if ((active0 & 0x4000000L) != 0L)
                    {
                        jjmatchedKind = 26;
                        jjmatchedPos = 2;
                    }
                    return jjMoveStringLiteralDfa3_0(active0, 0x200000L);
                case (char)85:
                    return jjMoveStringLiteralDfa3_0(active0, 0x10000000L);
                case (char)99:
                    return jjMoveStringLiteralDfa3_0(active0, 0x800000L);
                case (char)100:
                    if ((active0 & 0x2000000L) != 0L)
                    {
                        jjmatchedKind = 25;
                        jjmatchedPos = 2;
                    }
                    break;
                case (char)107:
                    return jjMoveStringLiteralDfa3_0(active0, 0x400000L);
                case (char)108:
                    return jjMoveStringLiteralDfa3_0(active0, 0x28000000L);
                case (char)116:
                    if ((active0 & 0x4000000L) != 0L)
                    {
                        jjmatchedKind = 26;
                        jjmatchedPos = 2;
                    }
                    return jjMoveStringLiteralDfa3_0(active0, 0x200000L);
                case (char)117:
                    return jjMoveStringLiteralDfa3_0(active0, 0x10000000L);
                default:
                    break;
            }
            return jjMoveNfa_0(0, 2);
        }
        /// <summary>
        /// Fourth character: the candidates surviving from earlier positions decide which kind a
        /// shared final character completes.
        /// </summary>
        private int jjMoveStringLiteralDfa3_0(long old0, long active0)
        {
            if (((active0 &= old0)) == 0L)
                return jjMoveNfa_0(0, 2);
            try { curChar = inputStream.ReadChar(); }
            catch (System.IO.IOException)
            {
                return jjMoveNfa_0(0, 2);
            }
            switch (curChar)
            {
                case (char)65:
                    return jjMoveStringLiteralDfa4_0(active0, 0x800000L);
                case (char)69:
                    // Kinds 22 and 28 end on the same character; the else-if completes whichever
                    // of them is still a candidate.
                    if ((active0 & 0x400000L) != 0L)
                    {
                        jjmatchedKind = 22;
                        jjmatchedPos = 3;
                    }
                    else if ((active0 & 0x10000000L) != 0L)
                    {
                        jjmatchedKind = 28;
                        jjmatchedPos = 3;
                    }
                    break;
                case (char)76:
                    if ((active0 & 0x8000000L) != 0L)
                    {
                        jjmatchedKind = 27;
                        jjmatchedPos = 3;
                    }
                    break;
                case (char)83:
                    return jjMoveStringLiteralDfa4_0(active0, 0x20000000L);
                case (char)87:
                    return jjMoveStringLiteralDfa4_0(active0, 0x200000L);
                case (char)97:
                    return jjMoveStringLiteralDfa4_0(active0, 0x800000L);
                case (char)101:
                    if ((active0 & 0x400000L) != 0L)
                    {
                        jjmatchedKind = 22;
                        jjmatchedPos = 3;
                    }
                    else if ((active0 & 0x10000000L) != 0L)
                    {
                        jjmatchedKind = 28;
                        jjmatchedPos = 3;
                    }
                    break;
                case (char)108:
                    if ((active0 & 0x8000000L) != 0L)
                    {
                        jjmatchedKind = 27;
                        jjmatchedPos = 3;
                    }
                    break;
                case (char)115:
                    return jjMoveStringLiteralDfa4_0(active0, 0x20000000L);
                case (char)119:
                    return jjMoveStringLiteralDfa4_0(active0, 0x200000L);
                default:
                    break;
            }
            return jjMoveNfa_0(0, 3);
        }
        /// <summary>
        /// Fifth character. Kind 29 can complete here while kind 21's path continues.
        /// </summary>
        private int jjMoveStringLiteralDfa4_0(long old0, long active0)
        {
            if (((active0 &= old0)) == 0L)
                return jjMoveNfa_0(0, 3);
            try { curChar = inputStream.ReadChar(); }
            catch (System.IO.IOException)
            {
                return jjMoveNfa_0(0, 3);
            }
            switch (curChar)
            {
                case (char)69:
                    // Completing kind 29 at position 4 does not stop the chain. If only bit 29 was
                    // live, Dfa5's intersection with 0x200000 is 0 and the match of length 5
                    // stands.
                    if ((active0 & 0x20000000L) != 0L)
                    {
                        jjmatchedKind = 29;
                        jjmatchedPos = 4;
                    }
                    return jjMoveStringLiteralDfa5_0(active0, 0x200000L);
                case (char)80:
                    return jjMoveStringLiteralDfa5_0(active0, 0x800000L);
                case (char)101:
                    if ((active0 & 0x20000000L) != 0L)
                    {
                        jjmatchedKind = 29;
                        jjmatchedPos = 4;
                    }
                    return jjMoveStringLiteralDfa5_0(active0, 0x200000L);
                case (char)112:
                    return jjMoveStringLiteralDfa5_0(active0, 0x800000L);
                default:
                    break;
            }
            return jjMoveNfa_0(0, 4);
        }
        /// <summary>
        /// Sixth character, where kind 23 completes and kind 21's path goes on.
        /// </summary>
        private int jjMoveStringLiteralDfa5_0(long old0, long active0)
        {
            if (((active0 &= old0)) == 0L)
                return jjMoveNfa_0(0, 4);
            try { curChar = inputStream.ReadChar(); }
            catch (System.IO.IOException)
            {
                return jjMoveNfa_0(0, 4);
            }
            switch (curChar)
            {
                case (char)69:
                    if ((active0 & 0x800000L) != 0L)
                    {
                        jjmatchedKind = 23;
                        jjmatchedPos = 5;
                    }
                    return jjMoveStringLiteralDfa6_0(active0, 0x200000L);
                case (char)101:
                    if ((active0 & 0x800000L) != 0L)
                    {
                        jjmatchedKind = 23;
                        jjmatchedPos = 5;
                    }
                    return jjMoveStringLiteralDfa6_0(active0, 0x200000L);
                default:
                    break;
            }
            return jjMoveNfa_0(0, 5);
        }
        /// <summary>
        /// Seventh character, which completes kind 21, the longest literal here; every outcome then
        /// hands over to the pattern matcher at position 6.
        /// </summary>
        private int jjMoveStringLiteralDfa6_0(long old0, long active0)
        {
            if (((active0 &= old0)) == 0L)
                return jjMoveNfa_0(0, 5);
            try { curChar = inputStream.ReadChar(); }
            catch (System.IO.IOException)
            {
                return jjMoveNfa_0(0, 5);
            }
            switch (curChar)
            {
                case (char)78:
                    if ((active0 & 0x200000L) != 0L)
                    {
                        jjmatchedKind = 21;
                        jjmatchedPos = 6;
                    }
                    break;
                case (char)110:
                    if ((active0 & 0x200000L) != 0L)
                    {
                        jjmatchedKind = 21;
                        jjmatchedPos = 6;
                    }
                    break;
                default:
                    break;
            }
            return jjMoveNfa_0(0, 6);
        }
        /// <summary>
        /// Queues a state for the next character at most once per round. This keeps each half of
        /// jjstateSet within its 47 slots.
        /// </summary>
        private void jjCheckNAdd(int state)
        {
            if (jjrounds[state] != jjround)
            {
                jjstateSet[jjnewStateCnt++] = state;
                jjrounds[state] = jjround;
            }
        }
        /// <summary>
        /// Appends jjnextStates[start] through jjnextStates[end] inclusive, without the duplicate
        /// check. Example: (13, 14) appends states 44 and 46. The do-while loop needs start &lt;=
        /// end, or it runs past end.
        /// </summary>
        private void jjAddStates(int start, int end)
        {
            do
            {
                jjstateSet[jjnewStateCnt++] = jjnextStates[start];
            } while (start++ != end);
        }
        /// <summary>
        /// Queues two specific states, each with the duplicate check.
        /// </summary>
        private void jjCheckNAddTwoStates(int state1, int state2)
        {
            jjCheckNAdd(state1);
            jjCheckNAdd(state2);
        }
        /// <summary>
        /// Same inclusive range walk over jjnextStates as jjAddStates, but each state goes through
        /// the duplicate check.
        /// </summary>
        private void jjCheckNAddStates(int start, int end)
        {
            do
            {
                jjCheckNAdd(jjnextStates[start]);
            } while (start++ != end);
        }
        /// <summary>
        /// Runs the pattern automaton from startState over the token again, then reconciles its
        /// result with the literal match. curPos on entry is the index of the last character the
        /// literal steps read, and the return value is the number of characters read from the token
        /// start.
        /// </summary>
        private int jjMoveNfa_0(int startState, int curPos)
        {
            // The literal result is saved because the automaton overwrites jjmatchedKind and
            // jjmatchedPos as it goes.
            int strKind = jjmatchedKind;
            int strPos = jjmatchedPos;
            int seenUpto;
            // Rewinds to the token start so the first ReadChar rereads the first character.
            // Example: the literal steps read up to index 2, so Backup(3). seenUpto records how
            // far input was already read.
            inputStream.Backup(seenUpto = curPos + 1);
            try { curChar = inputStream.ReadChar(); }
            catch (System.IO.IOException x)
            {
                // A read failing right after a rewind is treated as an internal fault: it is
                // reported through FFDCFilter, and then an Error is thrown.
                IBM.XMS.Util.FFDCFilter.ProcessException(x, "IBM.XMS.Match.Selector.Impl.MatchParserImplTokenManager.jjMoveNfa_0", "XMS_MATCH_9", this);
                throw new Error("Internal Error");
            }
            curPos = 0;
            int startsAt = 0;
            // The current state list is jjstateSet[0..1), holding only startState, and states for
            // the next character are written from index 47 onward.
            jjnewStateCnt = 47;
            int i = 1;
            jjstateSet[0] = startState;
            // Best kind reached on the current character, with Int32.MaxValue meaning none.
            int kind = System.Int32.MaxValue;
            for (; ; )
            {
                // Before the counter reaches Int32.MaxValue, the stamps are reset so that an old
                // stamp can never equal a new round.
                if (++jjround == System.Int32.MaxValue)
                    ReInitRounds();
                // Characters below 64 map straight to one bit of a 64-bit mask; for example,
                // character 48 gives bit 48.
                if (curChar < 64)
                {
                    ulong biti1 = 1UL << curChar;
                    do
                    {
                        // Walks the current states from index i - 1 down to startsAt; each may
                        // queue states for the next character and lower kind.
                        switch (jjstateSet[--i])
                        {
                            // State 0 runs several independent if-chains, so one character can
                            // start several patterns. If it passes both masks, at 561 and 581,
                            // kind first becomes 36 and then 35, and the lower number is kept.
                            case 0:
                                if ((0x3ff000000000000L & biti1) != 0L)
                                {
                                    // Each "if (kind > n) kind = n" keeps the smallest kind that
                                    // ends on this character.
                                    if (kind > 36)
                                        kind = 36;
                                    jjCheckNAddStates(0, 6);
                                }
                                else if (curChar == 39)
                                    jjCheckNAddStates(7, 9);
                                else if (curChar == 46)
                                    jjCheckNAdd(18);
                                else if (curChar == 45)
                                    jjstateSet[jjnewStateCnt++] = 12;
                                else if (curChar == 34)
                                    jjCheckNAddStates(10, 12);
                                else if (curChar == 36)
                                {
                                    if (kind > 30)
                                        kind = 30;
                                    jjCheckNAdd(1);
                                }
                                if ((0x3fe000000000000L & biti1) != 0L)
                                {
                                    if (kind > 35)
                                        kind = 35;
                                    jjCheckNAddTwoStates(16, 14);
                                }
                                else if (curChar == 48)
                                    jjAddStates(13, 14);
                                // Character 48 reaches this test in addition to the chains above
                                // and also ends kind 35 at this position.
                                if (curChar == 48)
                                {
                                    if (kind > 35)
                                        kind = 35;
                                    jjCheckNAddTwoStates(13, 14);
                                }
                                break;
                            // State 1 re-adds itself, so kind 30 extends over any run of accepted
                            // characters.
                            case 1:
                                if ((0x3ff401000000000L & biti1) == 0L)
                                    break;
                                if (kind > 30)
                                    kind = 30;
                                jjCheckNAdd(1);
                                break;
                            case 2:
                                if (curChar == 34)
                                    jjCheckNAddStates(10, 12);
                                break;
                            case 3:
                                if ((0xfffffffbffffdbffL & biti1) != 0L)
                                    jjCheckNAddStates(10, 12);
                                break;
                            case 5:
                                if (curChar == 34)
                                    jjCheckNAddStates(10, 12);
                                break;
                            case 6:
                                // The closing character reached from state 6 completes kind 31.
                                if (curChar == 34 && kind > 31)
                                    kind = 31;
                                break;
                            case 7:
                                if ((0xff000000000000L & biti1) != 0L)
                                    jjCheckNAddStates(15, 18);
                                break;
                            case 8:
                                if ((0xff000000000000L & biti1) != 0L)
                                    jjCheckNAddStates(10, 12);
                                break;
                            case 9:
                                if ((0xf000000000000L & biti1) != 0L)
                                    jjstateSet[jjnewStateCnt++] = 10;
                                break;
                            case 10:
                                if ((0xff000000000000L & biti1) != 0L)
                                    jjCheckNAdd(8);
                                break;
                            case 11:
                                if (curChar == 45)
                                    jjstateSet[jjnewStateCnt++] = 12;
                                break;
                            case 12:
                                if (curChar != 48)
                                    break;
                                if (kind > 35)
                                    kind = 35;
                                jjCheckNAddTwoStates(13, 14);
                                break;
                            case 13:
                                if ((0xff000000000000L & biti1) == 0L)
                                    break;
                                if (kind > 35)
                                    kind = 35;
                                jjCheckNAddTwoStates(13, 14);
                                break;
                            case 15:
                                if ((0x3fe000000000000L & biti1) == 0L)
                                    break;
                                if (kind > 35)
                                    kind = 35;
                                jjCheckNAddTwoStates(16, 14);
                                break;
                            case 16:
                                if ((0x3ff000000000000L & biti1) == 0L)
                                    break;
                                if (kind > 35)
                                    kind = 35;
                                jjCheckNAddTwoStates(16, 14);
                                break;
                            case 17:
                                if (curChar == 46)
                                    jjCheckNAdd(18);
                                break;
                            case 18:
                                if ((0x3ff000000000000L & biti1) == 0L)
                                    break;
                                if (kind > 36)
                                    kind = 36;
                                jjCheckNAddStates(19, 21);
                                break;
                            case 20:
                                if ((0x280000000000L & biti1) != 0L)
                                    jjCheckNAdd(21);
                                break;
                            case 21:
                                if ((0x3ff000000000000L & biti1) == 0L)
                                    break;
                                if (kind > 36)
                                    kind = 36;
                                jjCheckNAddTwoStates(21, 22);
                                break;
                            case 23:
                            case 25:
                                if (curChar == 39)
                                    jjCheckNAddStates(7, 9);
                                break;
                            case 24:
                                if ((0xffffff7fffffffffL & biti1) != 0L)
                                    jjCheckNAddStates(7, 9);
                                break;
                            case 26:
                                if (curChar == 39)
                                    jjstateSet[jjnewStateCnt++] = 25;
                                break;
                            case 27:
                                // State 27 completes kind 38 on character 39.
                                if (curChar == 39 && kind > 38)
                                    kind = 38;
                                break;
                            case 28:
                                if ((0x3ff000000000000L & biti1) == 0L)
                                    break;
                                if (kind > 36)
                                    kind = 36;
                                jjCheckNAddStates(0, 6);
                                break;
                            case 29:
                                if ((0x3ff000000000000L & biti1) == 0L)
                                    break;
                                jjCheckNAddTwoStates(29, 30);
                                break;
                            case 30:
                                if (curChar != 46)
                                    break;
                                if (kind > 36)
                                    kind = 36;
                                jjCheckNAddStates(22, 24);
                                break;
                            case 31:
                                if ((0x3ff000000000000L & biti1) == 0L)
                                    break;
                                if (kind > 36)
                                    kind = 36;
                                jjCheckNAddStates(22, 24);
                                break;
                            case 33:
                                if ((0x280000000000L & biti1) != 0L)
                                    jjCheckNAdd(34);
                                break;
                            case 34:
                                if ((0x3ff000000000000L & biti1) == 0L)
                                    break;
                                if (kind > 36)
                                    kind = 36;
                                jjCheckNAddTwoStates(34, 22);
                                break;
                            case 35:
                                if ((0x3ff000000000000L & biti1) == 0L)
                                    break;
                                jjCheckNAddTwoStates(35, 36);
                                break;
                            case 37:
                                if ((0x280000000000L & biti1) != 0L)
                                    jjCheckNAdd(38);
                                break;
                            case 38:
                                if ((0x3ff000000000000L & biti1) == 0L)
                                    break;
                                if (kind > 36)
                                    kind = 36;
                                jjCheckNAddTwoStates(38, 22);
                                break;
                            case 39:
                                if ((0x3ff000000000000L & biti1) == 0L)
                                    break;
                                if (kind > 36)
                                    kind = 36;
                                jjCheckNAddStates(25, 27);
                                break;
                            case 41:
                                if ((0x280000000000L & biti1) != 0L)
                                    jjCheckNAdd(42);
                                break;
                            case 42:
                                if ((0x3ff000000000000L & biti1) == 0L)
                                    break;
                                if (kind > 36)
                                    kind = 36;
                                jjCheckNAddTwoStates(42, 22);
                                break;
                            case 43:
                                if (curChar == 48)
                                    jjAddStates(13, 14);
                                break;
                            case 45:
                                if ((0x3ff000000000000L & biti1) == 0L)
                                    break;
                                if (kind > 35)
                                    kind = 35;
                                jjCheckNAddTwoStates(45, 14);
                                break;
                            default: break;
                        }
                    } while (i != startsAt);
                }
                else if (curChar < 128)
                {
                    // Characters 64 to 127 use bit curChar & 0x3F; for example, 65 gives bit 1.
                    ulong biti2 = 1UL << (curChar & 0x3F);
                    do
                    {
                        switch (jjstateSet[--i])
                        {
                            // States 0 and 1 share one test, so the same characters both start
                            // kind 30 and continue it.
                            case 0:
                            case 1:
                                if ((0x7fffffe87fffffeL & biti2) == 0L)
                                    break;
                                if (kind > 30)
                                    kind = 30;
                                jjCheckNAdd(1);
                                break;
                            case 3:
                                if ((0xffffffffefffffffL & biti2) != 0L)
                                    jjCheckNAddStates(10, 12);
                                break;
                            case 4:
                                if (curChar == 92)
                                    jjAddStates(28, 30);
                                break;
                            case 5:
                                if ((0x14404410000000L & biti2) != 0L)
                                    jjCheckNAddStates(10, 12);
                                break;
                            case 14:
                                if ((0x100000001000L & biti2) != 0L && kind > 35)
                                    kind = 35;
                                break;
                            case 19:
                                if ((0x2000000020L & biti2) != 0L)
                                    jjAddStates(31, 32);
                                break;
                            case 22:
                                if ((0x5000000050L & biti2) != 0L && kind > 36)
                                    kind = 36;
                                break;
                            case 24:
                                // State 24 accepts every character in this range with no test and
                                // re-queues its group.
                                jjAddStates(7, 9);
                                break;
                            case 32:
                                if ((0x2000000020L & biti2) != 0L)
                                    jjAddStates(33, 34);
                                break;
                            case 36:
                                if ((0x2000000020L & biti2) != 0L)
                                    jjAddStates(35, 36);
                                break;
                            case 40:
                                if ((0x2000000020L & biti2) != 0L)
                                    jjAddStates(37, 38);
                                break;
                            case 44:
                                if (curChar == 120)
                                    jjCheckNAdd(45);
                                break;
                            case 45:
                                if ((0x7e0000007eL & biti2) == 0L)
                                    break;
                                if (kind > 35)
                                    kind = 35;
                                jjCheckNAddTwoStates(45, 14);
                                break;
                            case 46:
                                if (curChar == 88)
                                    jjCheckNAdd(45);
                                break;
                            default: break;
                        }
                    } while (i != startsAt);
                }
                else
                {
                    // Characters from 128 up go through a two-level lookup. Example: 0x4E00 gives
                    // hiByte 78, i1 = 1, l1 = bit 14, i2 = 0 and l2 = bit 0, which jjCanMove_0 or
                    // jjCanMove_1 then look up.
                    int hiByte = (int)(curChar >> 8);
                    int i1 = hiByte >> 6;
                    ulong l1 = 1UL << (hiByte & 0x3F);
                    int i2 = (curChar & 0xff) >> 6;
                    ulong l2 = 1UL << (curChar & 0x3F);
                    do
                    {
                        switch (jjstateSet[--i])
                        {
                            case 0:
                            case 1:
                                if (!jjCanMove_0(hiByte, i1, i2, l1, l2))
                                    break;
                                if (kind > 30)
                                    kind = 30;
                                jjCheckNAdd(1);
                                break;
                            case 3:
                                if (jjCanMove_1(hiByte, i1, i2, l1, l2))
                                    jjAddStates(10, 12);
                                break;
                            case 24:
                                if (jjCanMove_1(hiByte, i1, i2, l1, l2))
                                    jjAddStates(7, 9);
                                break;
                            default: break;
                        }
                    } while (i != startsAt);
                }
                // A kind reached on this character replaces the earlier best, because it ends
                // later and the longest match is preferred.
                if (kind != System.Int32.MaxValue)
                {
                    jjmatchedKind = kind;
                    jjmatchedPos = curPos;
                    kind = System.Int32.MaxValue;
                }
                ++curPos;
                // Swaps halves. Example: reading [0,1) and writing from 47 up to 49 gives i = 49,
                // jjnewStateCnt = 0 and startsAt = 47; if nothing had been written, i would equal
                // startsAt at 47 and the scan would stop.
                if ((i = jjnewStateCnt) == (startsAt = 47 - (jjnewStateCnt = startsAt)))
                    break;
                try { curChar = inputStream.ReadChar(); }
                catch (System.IO.IOException)
                {
                    // End of input ends the scan with the best match so far.
                    break;
                }
            }
            // The automaton matched strictly farther than the literal steps, so its kind and
            // length win outright.
            if (jjmatchedPos > strPos)
                return curPos;

            int len;
            // Otherwise the stream must end at the farther of the two scans, as NextToken expects.
            // Example: the literal steps read to seenUpto 3 and the automaton stopped at curPos 1,
            // so len is 3 and 2 characters are read again.
            if ((len = System.Math.Max(curPos, seenUpto)) > curPos)
            {
                int jj = len - System.Math.Min(curPos, seenUpto);

                while (jj-- > 0)
                {
                    try { curChar = inputStream.ReadChar(); }
                    catch (System.IO.IOException x)
                    {
                        IBM.XMS.Util.FFDCFilter.ProcessException(x, "IBM.XMS.Match.Selector.Impl.MatchParserImplTokenManager.jjMoveNfa_0", "XMS_MATCH_10", this);
                        throw new Error("Internal Error : Please send a bug report.");
                    }
                }
            }

            // A longer literal match is restored. At equal length, the lower kind wins, so a
            // literal kind such as 20 beats automaton kind 30 ending at the same position.
            if (jjmatchedPos < strPos)
            {
                jjmatchedKind = strKind;
                jjmatchedPos = strPos;
            }
            else if (jjmatchedPos == strPos && jjmatchedKind > strKind)
                jjmatchedKind = strKind;

            // This is the count of characters read; NextToken backs up from it to jjmatchedPos.
            return len;
        }
        /// <summary>
        /// Bitsets read by jjCanMove_0 and jjCanMove_1 through index i1 or i2 and bit l1 or l2 for
        /// characters from 128 up.
        /// </summary>
        internal static readonly ulong[] jjbitVec0 = {
            0x1ff00000fffffffeL, 0xffffffffffffc000L, 0xffffffffL, 0x600000000000000L
        };
        internal static readonly ulong[] jjbitVec2 = {
            0x0L, 0x0L, 0x0L, 0xff7fffffff7fffffL
        };
        internal static readonly ulong[] jjbitVec3 = {
            0x0L, 0xffffffffffffffffL, 0xffffffffffffffffL, 0xffffffffffffffffL
        };
        internal static readonly ulong[] jjbitVec4 = {
            0xffffffffffffffffL, 0xffffffffffffffffL, 0xffffL, 0x0L
        };
        internal static readonly ulong[] jjbitVec5 = {
            0xffffffffffffffffL, 0xffffffffffffffffL, 0x0L, 0x0L
        };
        internal static readonly ulong[] jjbitVec6 = {
            0x3fffffffffffL, 0x0L, 0x0L, 0x0L
        };
        internal static readonly ulong[] jjbitVec7 = {
            0xfffffffffffffffeL, 0xffffffffffffffffL, 0xffffffffffffffffL, 0xffffffffffffffffL
        };
        internal static readonly ulong[] jjbitVec8 = {
            0x0L, 0x0L, 0xffffffffffffffffL, 0xffffffffffffffffL
        };
        /// <summary>
        /// State lists for jjAddStates and jjCheckNAddStates, which address inclusive ranges of
        /// this array by index.
        /// </summary>
        internal static readonly int[] jjnextStates = {
            29, 30, 35, 36, 39, 40, 22, 24, 26, 27, 3, 4, 6, 44, 46, 3, 
            4, 8, 6, 18, 19, 22, 31, 32, 22, 39, 40, 22, 5, 7, 9, 20, 
            21, 33, 34, 37, 38, 41, 42, 
        };
        /// <summary>
        /// Indexed by kind. A non-null entry is the fixed text jjFillToken gives that kind, and
        /// null means the text is taken from the stream; entries from 14 onward are null.
        /// </summary>
        public static readonly string[] jjstrLiteralImages = {
            "", "\x3c", "\x3e", "\x3c\x3d", "\x3e\x3d", "\x3c\x3e", "\x3d", "\x2b", "\x2d", "\x2a", "\x2f", "\x28", 
            "\x29", "\x2c", null, null, null, null, null, null, null, null, null, null, null, 
            null, null, null, null, null, null, null, null, null, null, null, null, null, null, 
        };
        /// <summary>
        /// A single entry, which is why SwitchTo accepts only state 0.
        /// </summary>
        public static readonly string[] lexStateNames = {
            "DEFAULT", 
        };
        /// <summary>
        /// Bit k set means kind k is returned as a token. Bits 14 to 18 are clear, so those kinds
        /// are skipped by NextToken.
        /// </summary>
        internal static readonly long[] jjtoToken = {
            0x58fff83fffL, 
        };
        /// <summary>
        /// Bits 14 to 18 are set here, the same kinds left out of jjtoToken.
        /// </summary>
        internal static readonly long[] jjtoSkip = {
            0x7c000L, 
        };
        /// <summary>
        /// One round stamp per automaton state; there are 47 states.
        /// </summary>
        private int[] jjrounds = new int[47];
        /// <summary>
        /// Two halves of 47 slots: one holds the current states while the other collects the next
        /// ones.
        /// </summary>
        private int[] jjstateSet = new int[94];

        /** Switch to specified lex state. */
        public virtual void SwitchTo(int lexState)
        {
            if (lexState >= 1 || lexState < 0)
                throw new TokenMgrError("Error: Ignoring invalid lexical state : " + lexState + ". State unchanged.", 2);
            else
                curLexState = lexState;
        }

        /// <summary>
        /// Must run only after jjmatchedKind is final and the stream is backed up, because the
        /// kind, the stream image and all four positions are read here.
        /// </summary>
        private Token jjFillToken()
        {
            Token t = Token.NewToken(jjmatchedKind);
            t.kind = jjmatchedKind;
            string im = jjstrLiteralImages[jjmatchedKind];
            // Fixed-text kinds take their literal; all others copy the characters from the stream.
            t.image = (im == null) ? inputStream.GetImage() : im;
            t.beginLine = inputStream.BeginLine;
            t.beginColumn = inputStream.BeginColumn;
            t.endLine = inputStream.EndLine;
            t.endColumn = inputStream.EndColumn;
            return t;
        }

        /** Reinitialise parser. */
        public virtual void ReInit(ICharStream stream)
        {
            jjmatchedPos =
            jjnewStateCnt =
            0;
            curLexState = defaultLexState;
            inputStream = stream;
            ReInitRounds();
        }

        /// <summary>
        /// Sets jjround to Int32.MinValue + 1 and every stamp to Int32.MinValue, so no state counts
        /// as already queued.
        /// </summary>
        private void ReInitRounds()
        {
            int i;
            jjround = unchecked((int)0x80000001);
            for (i = 47; i-- > 0; )
                jjrounds[i] = unchecked((int)0x80000000);
        }

        /** Reinitialise parser. */
        public virtual void ReInit(ICharStream stream, int lexState)
        {
            ReInit(stream);
            SwitchTo(lexState);
        }

        /// <summary>
        /// Decides whether a character from 128 up is allowed in automaton states 0 and 1. High
        /// byte 0 and four other named high bytes use the fine table selected by i2 and l2; any
        /// other high byte is decided for its whole 256-character block by jjbitVec0 with i1 and
        /// l1.
        /// </summary>
        private static bool jjCanMove_0(int hiByte, int i1, int i2, ulong l1, ulong l2)
        {
            switch (hiByte)
            {
                case 0:
                    return (MatchParserImplTokenManager.jjbitVec2[i2] & l2) != 0L;
                case 48:
                    return (MatchParserImplTokenManager.jjbitVec3[i2] & l2) != 0L;
                case 49:
                    return (MatchParserImplTokenManager.jjbitVec4[i2] & l2) != 0L;
                case 51:
                    return (MatchParserImplTokenManager.jjbitVec5[i2] & l2) != 0L;
                case 61:
                    return (MatchParserImplTokenManager.jjbitVec6[i2] & l2) != 0L;
                default:
                    if ((MatchParserImplTokenManager.jjbitVec0[i1] & l1) != 0L)
                        return true;
                    return false;
            }
        }
        /// <summary>
        /// Decides whether a character from 128 up may continue states 3 and 24, with high byte 0
        /// looked up per character and other high bytes decided per block.
        /// </summary>
        private static bool jjCanMove_1(int hiByte, int i1, int i2, ulong l1, ulong l2)
        {
            switch (hiByte)
            {
                case 0:
                    return (MatchParserImplTokenManager.jjbitVec8[i2] & l2) != 0L;
                default:
                    if ((MatchParserImplTokenManager.jjbitVec7[i1] & l1) != 0L)
                        return true;
                    return false;
            }
        }
    }

    /// <summary>
    /// Resolver that leaves identifiers as they are and only has them assigned a position.
    /// </summary>
    internal class MinimalResolver : IResolver
    {
        /// <summary>
        /// Calls positionAssigner.Assign on the identifier and then returns that same identifier as
        /// the selector.
        /// </summary>
        public virtual ISelector Resolve(Identifier id, IPositionAssigner positionAssigner)
        {
            positionAssigner.Assign(id);
            return id;
        }
    }
}
