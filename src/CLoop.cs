/*
 * Detects loop passes that were entered but never exited, and treats each one as a crash. Enter
 * and Exit set and clear a flag for each loop around every pass. Check is called by Enter or from
 * an exception handler. When it finds the flag still set, it counts the crash, stores the count
 * and time in CToo.m_Ini, clears the flag and sets the pending report. Only the first crash not
 * caused by running out of memory reports e_Crash, while every OutOfMemoryException sets
 * e_OutOfMemory.
 */
using UnityEngine;
using System;

public static class CLoop // static because we don't want to GetComponent for that, and it's better for performance
{
    public enum EReport
    {
        e_Off = 0,
        e_Crash = 1,
        e_Bug = 2,
        e_OutOfMemory = 3
    }

    /// <summary>
    /// Ini key names, indexed by the ELoop value like the arrays below; the crash time is stored
    /// under the same key with Time appended.
    /// </summary>
    private static readonly string[] m_LoopName = { "LoopGame", "LoopGuiRender", "LoopGuiProcess", "LoopInit", "LoopTour", "LoopNetwork" };
    private static readonly bool[] m_InLoop = new bool[(int)ELoop.e_Nb];

    private static readonly int[] m_NbCrash = new int[(int)ELoop.e_Nb];
    private static readonly double[] m_LastCrashTime = new double[(int)ELoop.e_Nb];
    public static double m_AnyLastCrashTime = -99999.0f;
    public static bool m_FirstCrash = true;

    public static ELoop m_CrashInLoop;
    public static EReport m_NeedToSendReport = EReport.e_Off;

    public static void Enter( ELoop Loop )
    {
        // A flag still set here means the previous pass never reached Exit, so Check records it as
        // a crash before the new pass starts.
        if ( !Check( Loop ) )
        {
            Debug.LogError( "CLoop.Enter() called while still in loop ! Forgot to call CLoop.Exit() ?" );
        }

        m_InLoop[(int)Loop] = true;
    }

    public static void Exit( ELoop Loop )
    {
        CAssert.Check( m_InLoop[(int)Loop], string.Empty );

        m_InLoop[(int)Loop] = false;
    }

    public static bool Check( ELoop Loop, Exception e = null )
    {
        int Index = (int)Loop;

        if ( m_InLoop[Index] )
        {
            m_AnyLastCrashTime = m_LastCrashTime[Index] = CToo.m_Time;

            m_NbCrash[Index]++;
            if ( CToo.m_Ini != null )
            {
                CToo.m_Ini.SetValue( "Intern", m_LoopName[Index], (double)m_NbCrash[Index] );
                CToo.m_Ini.SetValue( "Intern", m_LoopName[Index] + "Time", m_LastCrashTime[Index] );
            }

            m_InLoop[(int)Loop] = false;

            // Out of memory sets the report directly, skipping the first-crash gate and the
            // Crashed call, and overrides any pending report.
            if ( e is OutOfMemoryException )
            {
                m_NeedToSendReport = EReport.e_OutOfMemory;
            }
            else if ( m_FirstCrash )
            {
                m_FirstCrash = false;
                m_CrashInLoop = Loop;

                NeedToSendReport( EReport.e_Crash );
            }

            return false;
        }

        return true;
    }

    public static void NeedToSendReport( EReport Report = EReport.e_Crash )
    {
        m_NeedToSendReport = Report;

        #region Not mandatory but nice security
        if ( Report != EReport.e_Off )
        {
            CGameSys.m_pCurrent.Crashed();
        }
        #endregion
    }

    public static void Log( string Label, Exception e, string Info )
    {
        Debug.LogError( Label + " : " + CToo.ReplaceFirst( e.ToString(), "\n", Info + "\n" ).Replace( "D:\\Unity - All Versions\\Projects\\Tennis Elbow 4\\Assets\\Plugins\\LibBase\\", "Assets/Plugins/LibBase/" ) );
    }
}
