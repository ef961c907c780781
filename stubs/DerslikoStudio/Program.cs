// Stand-in for Dersliko Studio, the app that the setup installs and starts; the real app can't be had here.
// It only says that it started, and ends.
using System;

static class Program {
    static void Main() { Console.WriteLine("Dersliko Studio başlatıldı."); }
}
