/*
 * Holds the state of the current painting competition and whether the player placed in one, parsed
 * from two JSON nodes. SetData clears the winner state, reads the active competition's dates and
 * topic, then scans the winner slots for the player's moshling code. Claiming a prize reports the
 * place and then clears the winner state.
 */
using System;
using UnityEngine;

public class CompetitionModel
{
    public bool isActive { get; private set; }
    public string topic { get; private set; }
    public int daysLeft { get; private set; }
    public bool isCompetitionWinner { get; private set; }
    public string winningCompetitionName { get; private set; }
    public int winningCompetitionPlace { get; private set; }

    const int TOTAL_WINNING_PLACES = 4;

    public CompetitionModel()
    {
        InitNoCompetitionWinner();
        SetNoActiveCompetition();
    }

    /// <summary>
    /// Set competition data.
    /// </summary>
    public void SetData(string moshlingCode, SimpleJSON.JSONNode googenheimnCompetitionJson, SimpleJSON.JSONNode googenheimnCompetitionWinnerJson)
    {
        Debug.Log("[CompetitionModel] CompetitionModel");

        // Must run before ParseCompetitionWinners, because a true isCompetitionWinner left over
        // from an earlier call would make every slot be skipped.
        InitNoCompetitionWinner();
        ParseActiveCompetition(googenheimnCompetitionJson);
        ParseCompetitionWinners(moshlingCode, googenheimnCompetitionWinnerJson);
    }

    /// <summary>
    /// Parse current competition info.
    /// </summary>
    void ParseActiveCompetition(SimpleJSON.JSONNode googenheimnCompetitionJson)
    {
        string startDateString = (string)googenheimnCompetitionJson["start"];
        string endDateString = (string)googenheimnCompetitionJson["end"];

        if (!string.IsNullOrEmpty(endDateString))
        {
            if (DateTime.Parse(startDateString) <= DateTimeController.ServerTime.Date) //check whether the start time has gone
            {
                // The end date is measured from midnight of the server day; Convert.ToInt32 rounds
                // to the nearest whole day with halves to even, so 10 days gives 10 and 2.5 days
                // gives 2.
                TimeSpan timeLeft = DateTime.Parse(endDateString) - DateTimeController.ServerTime.Date;
                daysLeft = System.Convert.ToInt32(timeLeft.TotalDays);

                // An end date of today or earlier leaves zero or fewer days, so the competition is
                // treated as inactive.
                if (daysLeft <= 0)
                {
                    SetNoActiveCompetition();
                    return;
                }

                isActive = true;
                topic = (string)googenheimnCompetitionJson["topic"];
            }
            else
            {
                SetNoActiveCompetition();
            }
        }
        else
        {
            SetNoActiveCompetition();
        }
    }

    void SetNoActiveCompetition()
    {
        isActive = false;
        daysLeft = 0;
        topic = "";
    }

    /// <summary>
    /// Parse competition winners.
    /// </summary>
    void ParseCompetitionWinners(string moshlingCode, SimpleJSON.JSONNode googenheimnCompetitionWinnerJson)
    {
        for (int i = 1; i <= TOTAL_WINNING_PLACES; i++)
        {
            // Slot keys are zero-padded, so places 1 to 4 read the keys 01 to 04.
            ParseWinnerInfo(moshlingCode, i, (string)googenheimnCompetitionWinnerJson["0" + i]);
        }
    }

    void ParseWinnerInfo(string playerMoshlingCode, int position, string data)
    {
        if (!string.IsNullOrEmpty(data))
        {
            // Only the first matching slot is kept, and since slots are read from place 1 upward,
            // the best place wins.
            if (!isCompetitionWinner)
            {
                // Each entry is a competition name and a moshling code joined by an underscore; an
                // entry in slot 02 whose code part equals the player's code sets place 2 and that
                // competition name.
                string[] winnerData = data.Split('_');
                string competitionName = winnerData[0];
                string moshlingCode = winnerData[1];

                if (moshlingCode == playerMoshlingCode)
                {
                    winningCompetitionPlace = position;
                    winningCompetitionName = competitionName;
                    isCompetitionWinner = true;
                }
            }
        }
    }

    void InitNoCompetitionWinner()
    {
        isCompetitionWinner = false;
        winningCompetitionName = "";
        winningCompetitionPlace = -1;
    }

    /// <summary>
    /// Mark competition prize as claimed.
    /// </summary>
    public void MarkCompetitionPrizeAsClaimed()
    {
        // The place is sent before the reset, which would otherwise have turned it into -1.
        FirebaseUtil.FirebaseGoogenheimController.ClaimCompetitionPrize(winningCompetitionPlace);
        InitNoCompetitionWinner();
    }
}
