using UnityEngine;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

[System.Serializable]
public class MatchData
{
    public string Version; // Version of the program in which the data was made

    public System.Int32 Course = -1; // Number; course id to play

    [System.NonSerialized]
    public int NumPlayers = 0; // Number of players

    [System.NonSerialized]
    private int _localPlayerIdx = 0; // Local player (index to the player array)

	public System.DateTime LastTurnTime; // Date and time of the last turn

    /// <summary>
    /// card data of all players
    /// </summary>	
	public MatchPlayerData[] PlayerData = new MatchPlayerData[GameScene.MAX_PLAYERS];

	[System.NonSerialized]
	private int _currentHole = 0;

	[System.NonSerialized]
	private int _opponentsCurrentHole = 0;

	public int OpponentPlayerIdx { get => _opponentPlayerIdx; }

    [System.NonSerialized]
    private int _opponentPlayerIdx = 1;

    public int LocalPlayerIdx { get => _localPlayerIdx; }

    [System.NonSerialized]
    private bool _waitForOpponent = false;

    public int HoleInPlay
	{
		// The hole both players have reached is the lower of the two counters.
		get { return Mathf.Min (_currentHole, _opponentsCurrentHole); }
	}

	public int NextHoleToPlay
	{
		get { return _currentHole; }
	}

	public bool WaitForOpponent
	{
		get { return _waitForOpponent; }
	}

    public bool IsLocalPlayerTurn = false; // True if it's the local players turn

    [System.NonSerialized]
    public bool IsInvitation = false; // True if this is an invitation

    public bool HasData()
    {
        return Course >= 0;
    }

    public void CopyIntoPlayerInfo()
    {
    }

    /// <summary>
    /// Play the match
    /// </summary>
    public void PlayMatch(bool loadScene)
    {
    }

    // set the current hole for each player data
    private void UpdateCurrentHoles()
    {
        // Holes are numbered from 1 here; with no scored holes both stay at 1.
        _currentHole = 1;
        _opponentsCurrentHole = 1;
        // Holes are always nine, matching the Turns array length, and ChampionshipScores is read
        // at the same indices.
        for (int i = 0; i < 9; i++)
        {
			PlayerData [_localPlayerIdx].Turns [i].Score = PlayerData [_localPlayerIdx].Player.ChampionshipScores [i];
			if (PlayerData [_localPlayerIdx].Turns [i].Score > 0) {
				// The next hole is one past the last scored one: scores on indices 0 to 2 give
				// hole 4. A gap still counts later holes.
				_currentHole = i + 1 + 1;
			}

			// While waiting for the opponent their hole number stays at 1, so HoleInPlay stays at
			// 1.
			if (!WaitForOpponent && PlayerData [_opponentPlayerIdx].Turns [i].Score > 0) {
				_opponentsCurrentHole = i + 1 + 1;
			}
		}
    }

    /// <summary>
    /// Add a shot to the current match data
    /// </summary>
    /// <param name="ballPos">Original position of the ball</param>
    /// <param name="velocity">Velocity of the shot</param>
    /// <param name="strength">Amount of strength applied</param>
    /// <param name="isRiskyShot">Whether it is risky shot or not</param>
    /// <param name="isPutting">Whether it is putting or not</param>
    /// <param name="blockSurfaceIndex">Surface index hit by the shot</param>
    public ShotData AddShot(Vector3 ballPos, Vector3 velocity, float strength, bool isRiskyShot, bool isPutting, int blockSurfaceIndex)
    {
        ShotData shot = new ShotData();

        shot.MakeShot(ballPos, velocity, strength, isRiskyShot, isPutting, blockSurfaceIndex);
		// Stores the shot for the player and hole GameScene reports, not necessarily the local
		// player.
		PlayerData [GameScene.CurrentPlayerIdx].Turns[GameScene.HoleIndex].Shots.Add (shot);

		return shot;
    }

	public void EndTurn()
	{
	}

	public void InitData()
	{
        Version = GameScene.Instance.GameData.BuildNumber;
		LastTurnTime = System.DateTime.UtcNow;

		// This runs after Version and LastTurnTime are set and only ever clears IsLocalPlayerTurn,
		// never sets it.
		UpdateLocalPlayerTurn ();
	}

	private void UpdateLocalPlayerTurn()
	{
		if (IsLocalPlayerTurn)
		{
			int localScore = 0;
			int opponentScore = 0;
			for (int h = 0; h < 9; h++)
			{
				if (PlayerData [_localPlayerIdx].Turns [h].Score > 0) {
					localScore++;
				}
				if (PlayerData [_opponentPlayerIdx].Turns [h].Score > 0) {
					opponentScore++;
				}
            }
			// The local player may only be on turn when they have scored no more holes than the
			// opponent: 3 against 3 keeps the flag, 4 against 3 clears it.
			if (localScore <= opponentScore)
				return;
			
			Debug.Log ("should be local but data says no");
		}
		IsLocalPlayerTurn = false;
	}

    /// <summary>
    /// Convert this class into byte array
    /// </summary>
    public byte[] ConvertToByteArray()
    {
        BinaryFormatter formatter = new BinaryFormatter();
        MemoryStream stream = new MemoryStream();
        // Fields marked NonSerialized, such as the player count, hole counters, indices and
        // PlayerInfo, are left out of the bytes.
        formatter.Serialize(stream, this);

        return stream.ToArray();
    }

    public void ConvertFromByteArray()
    {
    }

    /// <summary>
    /// Vector3 is serializable as well, but this class makes it a bit more
    /// compact to send across the net
    /// </summary>
    [System.Serializable]
    public struct InternalVector3
    {
        public float x, y, z;
        public InternalVector3(Vector3 source)
        {
            x = source.x;
            y = source.y;
            z = source.z;
        }

        public void FromVector3(Vector3 source)
        {
            x = source.x;
            y = source.y;
            z = source.z;
        }

        public Vector3 ToVector3()
        {
            return new Vector3(x, y, z);
        }
    }

    /// <summary>
    /// this is updated every frame until the ball stops
    /// </summary>
    [System.Serializable]
    public class ShotTimeData
	{
        public InternalVector3 Pos; // position of the ball in the scene
        public InternalVector3 Dir; // direction of the ball in the scene

        public ShotTimeData(Vector3 pos, Vector3 dir)
		{
			Pos = new InternalVector3 (pos);
			Dir = new InternalVector3 (dir);
		}
    }

    // 1 shot by a player
    [System.Serializable]
    public class ShotData
	{
        public InternalVector3 BallPos; // original ball position
        public float Strength; // amount of strength applied
        public byte TileIdx; // tile that gets hit
        public InternalVector3 Velocity; // offset vector of the applied force

        public int TileIndex
        {
            get
            {
                // A TileIdx of 255 stands for no tile, so it reads back as -1; 0 to 254 map
                // unchanged.
                int i = Convert.ToInt32(TileIdx);
                if (i == 255)
                    i = -1;
                return i;
            }
        }

        public enum EEvent
        {
            None,
            InHole,
            InWater,
            OOB
        }
        public EEvent Event;
        public List<ShotTimeData> TimeData = new List<ShotTimeData>();

        public ShotData()
        {
            Event = EEvent.None;
            TileIdx = 0;
        }

		public bool InHole()
		{
			return Event == EEvent.InHole;
		}

		public bool HitWater()
		{
			return Event == EEvent.InWater;
		}

		public bool OutOfBounds()
		{
			return Event == EEvent.OOB;
		}

		public bool IsRisky()
		{
			// Risky and putting are read back from the packed Strength, so both checks assume raw
			// strength below 10.
			return Strength >= 99;
		}

		public bool IsPutting()
		{
			// A risky putt (at least 110) reports not putting, as the risky test comes first.
			return !IsRisky () && Strength >= 10;
		}

		public float ActualStrength()
		{
			float strength = Strength;
			// Strips the packed flags: 115 gives 15, then 5.
			if (strength >= 100) strength -= 100;
			if (strength >= 10) strength -= 10;
			return strength;
		}

        public void MakeShot(Vector3 ballPos, Vector3 velocity, float strength, bool isRiskyShot, bool isPutting, int blockSurfaceIndex)
        {
            Event = EEvent.None;

            BallPos.FromVector3(ballPos);
            // Flags are packed into Strength: +10 for putting, +100 for risky. A risky putt of 5
            // is stored as 115.
            Strength = strength + (isPutting ? 10 : 0) + (isRiskyShot ? 100 : 0);
            // Convert.ToByte throws for indices above 255 or below -1; 255 itself collides with
            // the no-tile marker.
            TileIdx = Convert.ToByte(blockSurfaceIndex == -1 ? 255 : blockSurfaceIndex);
            Velocity.FromVector3(velocity);
            TimeData.Clear();
        }

        public void AddShotEvent(bool hasHole, bool inWater, bool OOB)
        {
            // Only the first true flag is kept: hole, then water, then out of bounds. With all
            // false the earlier event stays.
            if (hasHole)
            {
                Event = EEvent.InHole;
            }
            else if (inWater)
            {
                Event = EEvent.InWater;
            }
            else if (OOB)
            {
                Event = EEvent.OOB;
            }
        }

        /// <summary>
        /// update each frame to move the ball when it's been shot
        /// </summary>
        public void AddShotTimeData (Vector3 pos, Vector3 velocity)
		{
			ShotTimeData data = new ShotTimeData (pos, velocity);
            TimeData.Add(data);
        }
    }


    /// <summary>
    /// each turn in the game
    /// </summary>
    [System.Serializable]
    public class TurnData
	{
        public int Score;
        public List<ShotData> Shots = new List<ShotData>();
        public string Extra = "";
    }

    /// <summary>
    /// all the data for an individual player in the match
    /// </summary>
    [System.Serializable]
    public class MatchPlayerData
	{
		[System.NonSerialized]
		public PlayerInfo Player = null;

        public TurnData[] Turns = new TurnData[9];

        public string Extra = "";

        public MatchPlayerData()
        {
            // Every turn is created up front so Turns never holds null entries.
            for (int i = 0; i < 9; i++) Turns[i] = new TurnData();
        }
    }
}
