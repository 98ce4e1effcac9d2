/*
 * The stand-in for the Unity player's executable: it hands its arguments and standard input to
 * the engine stand-in's player side (UnityEngine.StandInPlayer), which starts the game, runs the
 * frames and carries out the typed commands, and exits with the game's exit code.
 */
using System;
using System.Text;

Console.InputEncoding = Encoding.UTF8;
Console.OutputEncoding = Encoding.UTF8;
return UnityEngine.StandInPlayer.Main(args, Console.In, Console.Out);
