// Stand-in for the game's HTTP server (see README): `dotnet run --project stubs/GameServer -- --urls http://127.0.0.1:8089`.
GameServerApp.Start(args).WaitForShutdown();
