/*
 * Pairs a serial number with the command that removes it, plus a container holding a serial string
 * and that model, which SerialListCell reads through SVM.
 */
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Pelviria.Elements
{
    public class SerialViewModel
    {
        public string SerialNumber { get; set; }
        public Command RemoveSerialCommand { get; set; }

        public SerialViewModel(string serial, Command removeCommand)
        {
            SerialNumber = serial;
            RemoveSerialCommand = removeCommand;
        }
    }

    public class SerialViewModelContainer
    {
        public String SN;
        public SerialViewModel SVM;

        public SerialViewModelContainer(string serial, SerialViewModel serialView)
        {
            SN = serial;
            SVM = serialView;
        }
    }
}
