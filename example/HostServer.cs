// The host's part for the game server: the stand-in (stubs/GameServer.cs) started once per process on
// a free loopback port, the WWW host setting pointed at it, and the special offer dialog prefab.
using System;
using UnityEngine;

public static partial class Host
{
	static GameServer server;

	public static GameServer Server {
		get { return server = server ?? new GameServer(); }
	}

	static partial void RegisterServer()
	{
		Environment.SetEnvironmentVariable("WWW_HOST_MAP", "game-server.example:58888=127.0.0.1:" + Server.Port);
		Asset("UI/SpecialOfferDialog", () => Make(@"
			SpecialOfferDialog:UIPanel
			SpecialOfferDialog/blackbg:BoxCollider
			SpecialOfferDialog/bg:UITexture
			SpecialOfferDialog/timer_label:UILabel,CountTimer
			SpecialOfferDialog/btn_buy:UITexture,BoxCollider
			SpecialOfferDialog/btn_close:BoxCollider"));
	}
}
