/*
 * Takes a snapshot of an interrupted animation clip so that it can be restarted later. Pause
 * records the first playing clip from a fixed list, along with its speed, its playback time, a
 * remaining duration supplied by the caller and the object's Y rotation, and it sets enabled.
 * Resume replays that clip from the saved state and returns the stored duration. Cancel discards
 * the snapshot.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ARAnimationResumeHelper
{
    String[] name_list = {"attack01","attack02","attack03","attack04"};

    //-- 優先度とかで抜けた時、戻れるように。
    public bool enabled;            // 中断した。
    public string name;             // 中断したアニメーション名
    public float speed;             // そのときのスピード
    public float time;              // そのときのアニメーション時間
    public float durationRemain;    // 残り時間
    public float rotation;          // そのときの姿勢
    List<string> clipNameList = new List<string>();

    public ARAnimationResumeHelper()
    {
        foreach(String name in name_list)
        {
            AddClipName( name );
        }
    }
    public void AddClipName( string name )
    {
        clipNameList.Add( name );
    }

    public void Pause( Animation anim, float remainTime )
    {
        if( anim.isPlaying == false )
        {
            return;
        }

        // Clips are checked in the order they were added, and the first one that exists and is
        // playing is recorded. If none matches, the fields and enabled keep their earlier values.
        for( int a = 0; a < clipNameList.Count; ++a )
        {
            if( anim[clipNameList[a]] == null )
            {
                continue;
            }

            if( anim.IsPlaying( clipNameList[a] ) == false )
            {
                continue;
            }

            enabled = true;
            
            name = clipNameList[a];
            speed = anim[clipNameList[a]].speed;
            time = anim[clipNameList[a]].time;
            durationRemain = remainTime;

            rotation = anim.transform.eulerAngles.y;

            break;
        }
    }

    // 復帰する。アニメーションスピードも復帰する。
    public float Resume( Animation anim ) 
    {
        // With no pending snapshot nothing is changed and 0 is returned, so callers can add the
        // result to a timer without checking first.
        if( enabled == false )
        {
            return 0.0f;
        }

        // Speed and time are written to the clip state before Play, so the clip is started with
        // the values captured at Pause.
        anim[name].speed = speed;
        anim[name].time = time;

        anim.Play( name );

        enabled = false;

        // Only the yaw is restored, and X and Z rotation are set to zero.
        anim.transform.rotation = Quaternion.Euler( 0.0f, rotation, 0.0f );

        return durationRemain;
    }

    //-------------------------------------
    // 中断中に死亡したなど、復帰不要になったときに使う。
    public void Cancel()
    {
        enabled = false;
    }
}
