/*
 * Runs reads and writes against one device driver and reports each result through a callback.
 * StartRead builds the driver from the model number via DeviceInitializer. The worker routines
 * then share that driver and the parameter arrays held in fields, and fill those arrays in place.
 * Each routine calls its EventHandler with the driver as sender and an EventReadArg holding the
 * array, IsAborted and ErrorCode. A ThreadAbortException, which Stop raises, sets IsAborted, any
 * other exception sets ErrorCode 1, and the handler is called in every case.
 */
using System;
using System.Collections;
using System.Threading;
using nDeviceCPPExtract;
using Logging;
using DeviceTools;
using SerialTepl;

namespace DeviceWork
{
    public partial class ThreadRead
    {
        /// <summary>
        /// Handlers are called without a null check, so the handler for a routine must be set
        /// before that routine runs.
        /// </summary>
        public EventHandler OnReadedCurrent { get; set; }
        public EventHandler OnWriteCurrent { get; set; }
        public EventHandler OnReadArhiv { get; set; }
        public EventHandler OnReadJournal { get; set; }

        private DeviceBase dev;
        private ParamVal[] currentparvals;
        private ParamValArh[] arhivparvals;
        private JournalDataParamsArh[] journalvals;
        private Thread threadread;

        /// <summary>
        /// Each worker routine wrapped as a ThreadStart, the delegate type a Thread runs.
        /// </summary>
        private ThreadStart mReadCurrent;
        private ThreadStart mWriteCurrent;
        private ThreadStart mCorrectTimeArhiv;
        private ThreadStart mReadArhiv;
        private ThreadStart mReadJournal;

        /// <summary>
        /// CorrectTime settings: the first time to write, the pause in seconds between writes, and
        /// the step kind (0 hour, 1 day, 2 month, anything else hour).
        /// </summary>
        public DateTime StartTimeCorrect;
        public int TimeSleep;
        public int StepTime;
        public ThreadRead()
        {
            this.mReadCurrent = new ThreadStart(this.ReadedCurrent);
            this.mWriteCurrent = new ThreadStart(this.WriteCurrent);
            this.mReadArhiv = new ThreadStart(this.ReadedArhiv);
            this.mCorrectTimeArhiv = new ThreadStart(this.CorrectTime);
            this.mReadJournal = new ThreadStart(this.ReadedJournal);
        }

        /// <summary>
        /// Model is reassigned after Init. This also sets it on drivers whose constructor ignores
        /// the model number. A model without a driver is reported through OnReadedCurrent with
        /// ErrorCode 1.
        /// </summary>
        public void StartRead(IConnectorSerial ConnectSerial, ParamVal[] parvals, int model)
        {
            dev = DeviceInitializer.Init(model, ConnectSerial);
            // When the driver is a LoraWanWrapper, the model goes to the wrapped driver. A null
            // driver, as for model 18, skips this line.
            if (dev != null)
                dev.Model = model;
            StartRead(ConnectSerial, parvals, dev);
        }

        public void Stop()
        {
            if (this.threadread != null)
            {
                // An abort is requested only while the thread runs or waits. The routine then ends
                // in its ThreadAbortException branch and reports IsAborted.
                if (this.threadread.ThreadState == ThreadState.Running || this.threadread.ThreadState == ThreadState.WaitSleepJoin)
                {
                    this.threadread.Abort();
                }
            }

        }

        private void WriteCurrent()
        {
            EventReadArg e = new EventReadArg();
            e.resultcurrent = this.currentparvals;
            ParametrValue[] answer;
            try
            {
                // NewCurrPars returns one answer per written parameter, matched by index. Only
                // Time and Qualit are copied back, so Value stays as written. The answer array
                // must not be longer than currentparvals.
                answer = dev.NewCurrPars(this.currentparvals);
                e.IsAborted = false;
                e.ErrorCode = 0;
                if (e != null)
                {
                    for(int i=0;i<answer.Length;i++)
                    {
                        currentparvals[i].val.Time = answer[i].Time;
                        currentparvals[i].val.Qualit = answer[i].Qualit;
                    }
                    this.OnWriteCurrent(dev, e);
                }

            }
            catch (ThreadAbortException ae)
            {
                // On abort, ErrorCode keeps its default 0 and on other errors IsAborted stays
                // false, so a handler checks IsAborted first.
                e.IsAborted = true;
                this.OnWriteCurrent(dev, e);
            }
            catch (Exception ce)
            {
                e.ErrorCode = 1;
                this.OnWriteCurrent(dev, e);
            }
        }

        private void CorrectTime()
        {

            // Writes a time into parameter 0, steps forward, and repeats while the device answers
            // quality 192 and the next step is before now. The do-while writes at least once even
            // if the start is already past now. Example with StepTime 0, start 10:00 and now
            // 12:30: it writes 10:00, 11:00 and 12:00, steps to 13:00 and stops.
            DateTime StepTimeArhive = this.StartTimeCorrect;
            do
            {
                this.currentparvals[0].val.Value = StepTimeArhive;
                // A write that throws leaves the quality as it was, so the last step's 192 is
                // cleared first.
                this.currentparvals[0].val.Qualit = 0;
                this.WriteCurrent();
                // Any other quality ends the stepping early, but the write of the current time
                // after the loop still happens.
                if (this.currentparvals[0].val.Qualit != 192)
                    break;

                Thread.Sleep(this.TimeSleep*1000);
                
                switch (this.StepTime)
                {
                    case 0:
                        StepTimeArhive = StepTimeArhive.AddHours(1);
                        break;
                    case 1:
                        StepTimeArhive = StepTimeArhive.AddDays(1);
                        break;
                    case 2:
                        StepTimeArhive = StepTimeArhive.AddMonths(1);
                        break; 
                    default:
                        StepTimeArhive = StepTimeArhive.AddHours(1);
                        break;

                }
            } while (StepTimeArhive < DateTime.Now);
            // Finishes by writing the current time, whether the loop ran out or broke off; this
            // write also fires OnWriteCurrent.
            this.currentparvals[0].val.Value = DateTime.Now;
            this.WriteCurrent();
        }

        private void ReadedCurrent()
        {
            EventReadArg e = new EventReadArg();
            e.resultcurrent = this.currentparvals;
            try
            {
                // Model 424 is read in up to three batches, split by the part of NameP2 before the
                // first dot. "K" followed by a number below 11 goes to dataList, "K" with 11 or
                // more goes to sysList, and any text not starting with "K" goes to otherList. So
                // "K3.a" is data, "K12.b" is system and "T1" is other. "Kx.c" starts with K but
                // has no number, so it lands in no list, is never read, and keeps its val.
                if (dev.Model == 424)
                {
                    System.Collections.Generic.List<ParamVal> dataList = new System.Collections.Generic.List<ParamVal>();
                    System.Collections.Generic.List<ParamVal> sysList = new System.Collections.Generic.List<ParamVal>();
                    System.Collections.Generic.List<ParamVal> otherList = new System.Collections.Generic.List<ParamVal>();
                    foreach (ParamVal par in this.currentparvals)
                    {
                        string[] str = par.NameP2.Split(".".ToCharArray());
                        if (str[0].IndexOf("K") == 0)
                        {
                            int numb = 0;
                            if (int.TryParse(str[0].Substring(1), out numb))
                            {
                                if (numb < 11)
                                {
                                    dataList.Add(par);
                                }
                                else
                                {
                                    sysList.Add(par);
                                }
                            }
                        }
                        else
                        {
                            otherList.Add(par);
                        }
                    }
                    // ToArray copies references, so the driver fills the same ParamVal objects
                    // that currentparvals holds.
                    dev.GetCurrPars(dataList.ToArray());
                    // If the first data entry comes back with quality 12, the later batches are
                    // not requested from the device. Their entries instead get a new value with
                    // quality 12 and that entry's time. An empty dataList always goes on to the
                    // system batch.
                    if (dataList.Count > 0 && dataList[0].val.Qualit == 12)
                    {
                        foreach (ParamVal par in sysList)
                        {
                            par.val = new ParametrValue();
                            par.val.Time = dataList[0].val.Time;
                            par.val.Qualit = 12;
                        }
                        foreach (ParamVal par in otherList)
                        {
                            par.val = new ParametrValue();
                            par.val.Time = dataList[0].val.Time;
                            par.val.Qualit = 12;
                        }
                    }
                    else
                    {
                        dev.GetCurrPars(sysList.ToArray());
                        // The same rule applies to the system batch: quality 12 on its first entry
                        // stamps the other batch without asking the device.
                        if (sysList.Count > 0 && sysList[0].val.Qualit == 12)
                        {
                            foreach (ParamVal par in otherList)
                            {
                                par.val = new ParametrValue();
                                par.val.Time = sysList[0].val.Time;
                                par.val.Qualit = 12;
                            }
                        }
                        else
                        {
                            dev.GetCurrPars(otherList.ToArray());
                        }
                    }
                }
                else
                {
                    // All other models read the whole array in one call.
                    dev.GetCurrPars(this.currentparvals);
                }
                e.IsAborted = false;
                e.ErrorCode = 0;
                if (e != null)
                {
                    this.OnReadedCurrent(dev, e);
                }
            }
            catch (ThreadAbortException ae)
            {
                e.IsAborted = true;
                this.OnReadedCurrent(dev, e);
            }
            catch (Exception ce)
            {
                e.ErrorCode = 1;
                this.OnReadedCurrent(dev, e);
            }
        }

        private void ReadedArhiv()
        {
            EventReadArg e = new EventReadArg();
            e.resultarhiv = this.arhivparvals;
            try
            {
                // The first call fills vals for each entry. The loop below then asks for what is
                // left whenever the newest value lies a full period or more before the end date.
                dev.GetArhPars(this.arhivparvals);
                bool isNelastResult = false;
                do
                {
                    isNelastResult = false;
                    // va holds one request per entry, even for skipped entries, so va[i] lines up
                    // with arhivparvals[i] when the results are merged.
                    System.Collections.Generic.List<ParamValArh> va = new System.Collections.Generic.List<ParamValArh>();
                    ParamValArh paramValArhForList;
                    foreach (ParamValArh p in this.arhivparvals)
                    {
                        paramValArhForList = new ParamValArh();
                        va.Add(paramValArhForList);
                        ArrayList vals = (p.vals as ArrayList);
                        if ((vals != null) && (vals.Count > 0))
                        {
                            ParametrValue pv = (ParametrValue)vals[vals.Count - 1];
                            // The end date of entry 0 is clamped to now. That end date, along with
                            // entry 0's NameP1 and NameP3, is used for every entry.
                            if (this.arhivparvals[0].DateEnd > DateTime.Now)
                            {
                                this.arhivparvals[0].DateEnd = DateTime.Now;
                            }
                            // This is the gap between the end date and the newest value. For
                            // example, an hourly archive (NameP3 "1") with newest value 10:00 and
                            // end 13:30 gives 3.5 hours, so the continuation asks for 10:00:01 to
                            // 13:30. A NameP3 that is not a number throws, and the read reports
                            // ErrorCode 1.
                            TimeSpan t = this.arhivparvals[0].DateEnd - pv.Time;
                            switch (int.Parse(this.arhivparvals[0].NameP3))
                            {
                                case 1: //час
                                    if (t.TotalHours >= 1)
                                    {
                                        isNelastResult = true;
                                        paramValArhForList.DateStart = pv.Time.AddSeconds(1);
                                    }
                                    else
                                    {
                                        // A continue inside the switch moves to the next entry of
                                        // the foreach, leaving this entry's request blank.
                                        continue;
                                    }
                                    break;
                                case 2: //сутки
                                    if (t.TotalDays >= 1)
                                    {
                                        isNelastResult = true;
                                        paramValArhForList.DateStart = pv.Time.AddSeconds(1);
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                    break;
                                case 3: //месяц
                                    // For a monthly archive the period is the day count of the end
                                    // date's month, for example 30 for an end date in April.
                                    if (t.TotalDays >= DateTime.DaysInMonth(this.arhivparvals[0].DateEnd.Year, this.arhivparvals[0].DateEnd.Month))
                                    {
                                        isNelastResult = true;
                                        paramValArhForList.DateStart = pv.Time.AddSeconds(1);
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                    break;
                                case 4://полчаса
                                    if (t.TotalMinutes >= 30)
                                    {
                                        isNelastResult = true;
                                        paramValArhForList.DateStart = pv.Time.AddSeconds(1);
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                    break;

                                default:
                                    continue;

                            }
                            paramValArhForList.DateEnd = this.arhivparvals[0].DateEnd;
                            paramValArhForList.NameP1 = this.arhivparvals[0].NameP1;
                            paramValArhForList.NameP2 = p.NameP2;
                            paramValArhForList.NameP3 = this.arhivparvals[0].NameP3;
                        }
                    }
                    if (isNelastResult)
                    {
                        // New values are appended to the original entries' lists, which are cast
                        // to ArrayList. The loop repeats while any continuation brought back at
                        // least one value, and ends at the first round with nothing new.
                        dev.GetArhPars(va.ToArray());
                        isNelastResult = false;
                        for (int i = 0; i < va.Count; i++)
                        {
                            ArrayList vals = (va[i].vals as ArrayList);
                            if (vals != null)
                            {
                                ((ArrayList)this.arhivparvals[i].vals).AddRange(vals);
                                if (vals.Count > 0)
                                {
                                    isNelastResult=true;
                                }
                            }
                        }
                        
                    }
                } while (isNelastResult);

                e.IsAborted = false;
                e.ErrorCode = 0;
                if (e != null)
                {
                    this.OnReadArhiv(dev, e);
                }
            }
            catch (ThreadAbortException ae)
            {
                e.IsAborted = true;
                this.OnReadArhiv(dev, e);
            }
            catch (Exception ce)
            {
                Logger.Error(ce, "Ошибка чтения архива из прибора");
                e.ErrorCode = 1;
                this.OnReadArhiv(dev, e);
            }
        }

        private void ReadedJournal()
        {
            EventReadArg e = new EventReadArg();
            e.resultjournals = this.journalvals;
            try
            {
                // Journals are read one after another into the same objects. An exception stops
                // the remaining journals, while the earlier ones keep what was already read.
                foreach (JournalDataParamsArh p in this.journalvals)
                {
                    dev.GetJournalData(p);
                }

                e.IsAborted = false;
                e.ErrorCode = 0;
                if (e != null)
                {
                    this.OnReadJournal(dev, e);
                }
            }
            catch (ThreadAbortException ae)
            {
                e.IsAborted = true;
                this.OnReadJournal(dev, e);
            }
            catch (Exception ce)
            {
                Logger.Error(ce, "Ошибка чтения журналов из прибора");
                e.ErrorCode = 1;
                this.OnReadJournal(dev, e);
            }
        }
    }

    /// <summary>
    /// Each routine fills only its own result array; the other two stay null.
    /// </summary>
    public class EventReadArg : EventArgs
    {
        public ParamVal[] resultcurrent { get; set; }
        public ParamValArh[] resultarhiv { get; set; }
        public JournalDataParamsArh[] resultjournals { get; set; }
        public bool IsAborted { get; set; }
        public Int32 ErrorCode { get; set; }
    }
}
