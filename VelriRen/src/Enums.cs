/*
 * Defines the enums and delegate types that the log viewer shares: kinds of action, condition,
 * click, entry, item source and log line, plus callbacks for a selected log line, a search request
 * and a size change. Each enum member has an explicit number, so casting an int to one of these
 * enums keeps its meaning even if the members are reordered.
 */
using System;

namespace VelriRen
{
    public enum ActionIndexEnum
    {
        AutoSelect = 0,
        DefaultHandler = 1,
        Enter = 2,
        Navigate = 3,
        Read = 4,
        SaveMessage = 5,
        SaveStatus = 6,
        SetStatus = 7,
        WaitForUpdate = 8,
        Write = 9,
        SetVariable = 10,
        SendKeys = 11,
        WSCall = 12,
        Event = 13,
        LogError = 14,
        MethodCall = 15,
    }

    public enum ClickTypeEnum
    {
        None = 0,
        ExpandContract = 1,
        StateChange = 2,
        Navigation = 3,
        CloseNavigation = 4,
        TodoIcon = 5,
        ScreenMagnify = 6,
        ClickEventSubscriber = 7,
    }

    public enum ConditionIndexEnum
    {
        Always = 0,
        MessageTest = 1,
        MessageTestNotStateTest = 2,
        ParmValue = 3,
        RowMatch = 4,
        RowMatchNot = 5,
        StateTest = 6,
        ScreenTest = 7,
        ScreenTestNot = 8,
        VarValue = 9,
    }

    public enum EntryTypeEnum
    {
        none = 0,
        Call = 1,
        Return = 2,
        CallReturn = 3,
    }

    public enum ItemClickTypeEnum
    {
        None = 0,
        ExpandContract = 1,
        ItemSelect = 2,
    }

    /// <summary>
    /// LogAlert chooses LogAlertStuck, LogAlertDefault or LogAlertMissingScreen from this list when
    /// it turns an alert into a work item.
    /// </summary>
    public enum ItemSourceEnum
    {
        LogMonitorReject = 0,
        LogWSExcept = 1,
        LogMonitorChanges = 2,
        LogMonitorComment = 3,
        LogHighResponseTime = 4,
        LogAlertStuck = 5,
        LogAlertDefault = 6,
        LogAlertMissingScreen = 7,
        UserEntry = 8,
    }

    /// <summary>
    /// LogAlert.MouseOver returns OverScreen when the pointer is over a drawn screen that gives a
    /// row,column tip.
    /// </summary>
    public enum LogClickTypeEnum
    {
        None = 0,
        ShowScreenChange = 1,
        OverSpan = 2,
        OverScreen = 3,
    }

    public delegate void LogLineSelected(string timeStampString);

    /// <summary>
    /// LogAlert passes TaskStart to its base class for every alert line.
    /// </summary>
    public enum LogTypeEnum
    {
        SimpleInfo = 0,
        CodePoint = 1,
        NextScreen = 2,
        TaskStart = 3,
        StateHandler = 4,
        Navigation = 5,
        Exception = 6,
    }

    public delegate void SearchRequested(object sender, SearchInfoArgs e);

    public delegate void SizeChangedEvent(int newWidth, int newHeight);
}
