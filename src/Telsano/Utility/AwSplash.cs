using System;
using System.Threading;
using System.Windows.Forms;

namespace Telsano.Utility
{
    /// <summary>
    /// Implements a class to show a splash image form using a thread.
    /// </summary>
    public class AwSplash
    {
        //Flag to end the splash image display from another thread
        private bool _requestedToEnd = false;
        //Form instance to show
        private Form _splashScreen;

        /// <summary>
        /// Start to show a specified form as a splash image
        /// </summary>
        /// <param name="splashScreen">Form instance to show as a splash image</param>
        public void BeginSplash(Form splashScreen)
        {
            // The form is shown from the worker thread started below, so the caller must not show
            // it or touch it afterwards.
            _splashScreen = splashScreen;
            //Create an instance of the thread that shows a splsh image
            Thread t = new Thread(new ThreadStart(splash_Thread));
            //Start the thread to display a splash image
            t.Start();
        }

        /// <summary>
        /// Request to end showing a spash image
        /// </summary>
        public void EndSplash()
        {
            //Set a flag to end a splash image from another thread
            _requestedToEnd = true;
        }

        /// <summary>
        /// Internal. Show a splash image form in thread
        /// </summary> 
        private void splash_Thread()
        {
            //Show a splash form specified in BeginSplash()
            _splashScreen.Show();
            //Redraw a splash form specified in BeginSplash()
            _splashScreen.Update();
            //Variable to check that 1 second has elapsed.
            long startTicks;
            // One tick is 100 nanoseconds, so 10000000 ticks make the one second minimum display
            // time.
            startTicks = DateTime.Now.Ticks;

            //Loop until the end is requested and 1 second has elapsed
            while (true)
            {
                // Handles the form's messages, so it is painted while it waits
                Application.DoEvents();
                //Sleep not to use CPU time more than necessary
                Thread.Sleep(10);
                // The flag alone does not end the loop: a request made before one second has
                // passed is held until the second is over.
                if (_requestedToEnd)
                {
                    //Is 1 second has elapsed or not?
                    if (DateTime.Now.Ticks - startTicks > 10000000)
                    {
                        // Only this break leaves the loop, so the splash stays up forever if
                        // EndSplash is never called.
                        break;
                    }
                }
            }

            //Hide a specified splash form
            _splashScreen.Hide();
            //Close a specified splash form
            _splashScreen.Close();
        }
    }
}
