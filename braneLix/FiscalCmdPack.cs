/*
 * Collects text commands into a shared list, then hands that list to a private execution pack that
 * walks it by one index and stores each answer, with its local time, on the command at that index.
 * Once createExePack succeeds, addSolrerexCmd refuses new commands, so the list no longer changes
 * while it is executed. A caller of the returned IExeCmdPack fetches the current command with
 * getLastCmd, sends it, then calls setAnswerAndNextCmd, which stores the answer and advances the
 * index. The pack is complete when the index reaches the command count; endPack sets it to the
 * count and cancelExePack sets it one past. Index, answer and port-name reads and writes go
 * through Interlocked.
 */
using selteVan;

namespace braneLix;

/// <summary>
/// Upload pack fiscal command.
/// inx             in cmdList      in exeCmdPack
/// =0..lastInx-1   exe cmds        exe comands
/// =lastInx    set answer          increment lastInx
/// =lastInx+1  oper cmd question   new comand
/// =cmdCount   empty               cancel pack, lastInx++
/// </summary>
public class FiscalCmdPack
{
    public int CmdCount => cmdList.Count;
    /// <summary>
    /// Returns -1 while no pack exists; after a cancel the value can be CmdCount + 1.
    /// </summary>
    public int getLastExeCmdInx() => exeCmdPack?.getLastCmdInx() ?? -1; 
    /// <summary>
    /// exeCmdPack is assigned only in createExePack and never cleared, so once locked the pack
    /// stays locked.
    /// </summary>
    public bool isLockedPack() => exeCmdPack != null;
    public bool isExeComplete() => (exeCmdPack?.isExeComplete() == true);
    #region add solrerex cmds
    public bool addSolrerexCmd(string solrerexCmd)
    {
        if (string.IsNullOrEmpty(solrerexCmd))
            return false;
        if (exeCmdPack != null)
        {
            LOG.WARN($"Already created ExePack and cannot add new cmd {solrerexCmd}");
            return false;
        }
        cmdList.Add(new SolrerexCmd(solrerexCmd));
        return true;
    }
    #endregion add solrerex cmds
    #region get from cmd
    /// <summary>
    /// An out-of-range index gives null here and in the two getters below; the answer getters also
    /// give null before an answer is set.
    /// </summary>
    public string? getSolrerexCmd(int inxCmd)
    {
        if (0 <= inxCmd && inxCmd < cmdList.Count)
            return cmdList[inxCmd].getCmdTxt();
        return null;
    }
    public string? getSolrerexAnswer(int inxCmd)
    {
        if (0 <= inxCmd && inxCmd < cmdList.Count)
            return cmdList[inxCmd].getAnswerTxt();
        return null;
    }
    public DateTime? getSolrerexAnswerDateTime(int inxCmd)
    {
        if (0 <= inxCmd && inxCmd < cmdList.Count)
            return cmdList[inxCmd].getAnswerDateTime();
        return null;
    }
    #endregion get from cmd
    #region execute cmd pack
    public IExeCmdPack? createExePack(int cmdTimeoutMillis)
    {
        // Clamps the timeout to at least 500 ms: 200 becomes 500, 1500 stays 1500.
        int cmdTimeout = Math.Max(500, cmdTimeoutMillis);
        // A second call, or a call with no commands added, returns null, so each instance gets at
        // most one pack.
        if (exeCmdPack == null && cmdList.Count > 0)
        {
            // The execution pack shares this cmdList, so answers it stores are read back through
            // getSolrerexAnswer.
            exeCmdPack = new ExeCmdPack(cmdList, cmdTimeout);
            return exeCmdPack;
        }
        return null;
    }
    /// <summary>
    /// Falls back to a fixed text when there is no pack or its port name was never set or is empty.
    /// </summary>
    public string getExeComPortName()
    {
        string? comm = exeCmdPack?.getComPortName();
        if (!string.IsNullOrEmpty(comm))
            return comm;
        return "Не определён";
    }
    #endregion execute cmd pack

    /// <summary>
    /// The time comes from the field initializer, so it is the moment the answer object is built.
    /// </summary>
    private class CmdAnswer
    {
        public readonly string? answerTxt;
        public readonly DateTime? answerDateTime = DateTime.Now;

        public CmdAnswer(string? val) => answerTxt = val;
    }
    /// <summary>
    /// The answer text and its time live in one object that is swapped as a whole, so a later
    /// answer replaces both together.
    /// </summary>
    private class SolrerexCmd
    {
        string cmdTxt;
        CmdAnswer? cmdAnswer = null;
        public SolrerexCmd(string cmdTxt_) => cmdTxt = cmdTxt_;
        public string getCmdTxt()
        {
            string ret = "";
            Interlocked.Exchange(ref ret, cmdTxt);
            return ret;
        }
        public void setAnswerTxt(string val)
            => Interlocked.Exchange(ref cmdAnswer, new CmdAnswer(val));
        public string? getAnswerTxt()
        {
            CmdAnswer? answer = null;
            // Reads the answer reference once, so the null check and the field access use the same
            // object.
            Interlocked.Exchange(ref answer, cmdAnswer);
            return answer?.answerTxt;
        }
        public DateTime? getAnswerDateTime()
        {
            CmdAnswer? answer = null;
            Interlocked.Exchange(ref answer, cmdAnswer);
            return answer?.answerDateTime;
        }
    }
    /// <summary>
    /// Entries are added only before the execution pack exists; afterwards the pack reads and
    /// answers them by index.
    /// </summary>
    private List<SolrerexCmd> cmdList = new List<SolrerexCmd>();
    
    private class ExeCmdPack : IExeCmdPack
    {
        private readonly List<SolrerexCmd>? cmdList;
        int cmdTimeoutMillis = 500; // Timeout ожидания ответа от ФР, ms
        /// <summary>
        /// Starts at 0. It runs 0..Count during normal execution, and cancelExePack sets it to
        /// Count + 1.
        /// </summary>
        int lastCmdInx;
        #region execute pgm
        string? comPortName;
        #endregion execute pgm
        public ExeCmdPack(List<SolrerexCmd> cmdList_, int cmdTimeoutMillis_)
        { cmdList = cmdList_; cmdTimeoutMillis = cmdTimeoutMillis_; }
        public bool isExeComplete()
        {
            if (cmdList == null)
                return true;
            // ">=" covers both endings: endPack leaves the index at Count and cancelExePack at
            // Count + 1.
            return getLastCmdInx() >= cmdList.Count;
        }
        public int getLastCmdInx()
        {
            int ret = -1;
            Interlocked.Exchange(ref ret, lastCmdInx);
            return ret;
        }
        private int incrementLastInx() => Interlocked.Increment(ref lastCmdInx);
        public void cancelExePack()
        {
            try
            {
                // With 3 commands the index becomes 4, so isExeComplete returns true and
                // getLastCmd returns false.
                Interlocked.Exchange(ref lastCmdInx, getCmdCount() + 1);
            }
            catch (Exception ex)
            {
                LOG.WARN(ex.Message);
            }
        }
        public int getCmdCount() => cmdList?.Count ?? 0;
        /// <summary>
        /// Returns false with null text once the index is outside the list; an exception is logged
        /// and cancels the pack.
        /// </summary>
        public bool getLastCmd(out string? lastCmdTxt)
        {
            int inxCmd = 0;
            lastCmdTxt = null;
            try
            {
                inxCmd = getLastCmdInx();
                if (0 > inxCmd || inxCmd >= getCmdCount())
                    return false;
                lastCmdTxt = cmdList![inxCmd].getCmdTxt();
                return true;
            }
            catch (Exception ex)
            {
                LOG.WARN($"Increment {nameof(inxCmd)}={inxCmd} '{ex.Message}'");
                cancelExePack();
            }
            return false;
        }
        /// <summary>
        /// The finally block advances the index whether the answer was stored, rejected as out of
        /// range, or threw. With index 1 of 3, the answer lands on command 1 and the index becomes
        /// 2.
        /// </summary>
        public bool setAnswerAndNextCmd(string solrerexAnswer)
        {
            try
            {
                return setLastAnswer(solrerexAnswer);
            }
            catch (Exception ex)
            {
                LOG.WARN(ex.Message);
            }
            finally { incrementLastInx(); }
            return false;
        }
        public void endPack()
        {
            // Returns early when already at or past the end, so a cancelled index of Count + 1 is
            // not lowered to Count.
            if (cmdList == null || getLastCmdInx() >= cmdList.Count)
                return;
            Interlocked.Exchange(ref lastCmdInx, cmdList.Count);
        }
        public int getCmdTimeoutMillis()
        {
            return cmdTimeoutMillis;
        }
        #region set/get
        public void setComPort(string comName_)
            => Interlocked.Exchange(ref comPortName, comName_);
        public string? getComPortName()
        {
            string? ret = null;
            Interlocked.Exchange(ref ret, comPortName);
            return ret;
        }
        #endregion set/get

        /// <summary>
        /// Stores the answer without moving the index; setAnswerAndNextCmd advances it afterwards.
        /// </summary>
        private bool setLastAnswer(string solrerexAnswer)
        {
            int inxCmd = getLastCmdInx();
            if (0 > inxCmd || inxCmd >= cmdList!.Count)
                return false;
            cmdList![inxCmd].setAnswerTxt(solrerexAnswer);
            return true;
        }
    }
    private ExeCmdPack? exeCmdPack;
}
