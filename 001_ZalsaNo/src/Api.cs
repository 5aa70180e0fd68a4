/*
 * Offers static calls for sessions, events, errors and user details, but every method body is
 * empty, so each call returns at once with no effect. No state is kept between calls and no call
 * order is enforced.
 */
using System;
using System.Collections.Generic;
using FlurryWP8SDK.Models;

namespace FlurryWP8SDK
{
    public class Api
    {
        public static void EndSession()
        {
        }

        /// <summary>
        /// The parameter list is never read, so null and empty lists are accepted alike.
        /// </summary>
        public static void EndTimedEvent(string eventId, List<Parameter> parameters)
        {
        }

        public static void EndTimedEvent(string eventId)
        {
        }

        public static void LogError(string message, Exception exception)
        {
        }

        public static void LogEvent(string eventId)
        {
        }

        /// <summary>
        /// The timed flag changes nothing here, and no later EndTimedEvent call is needed.
        /// </summary>
        public static void LogEvent(string eventId, bool timed)
        {
        }

        public static void LogEvent(string eventId, List<Parameter> parameters)
        {
        }

        public static void LogEvent(string eventId, List<Parameter> parameters, bool timed)
        {
        }

        public static void LogPageView()
        {
        }

        public static void SetAge(int age)
        {
        }

        public static void SetGender(Gender gender)
        {
        }

        public static void SetLocation(double latitude, double longitude, float accuracy)
        {
        }

        public static void SetReportUrl(string url)
        {
        }

        public static void SetSecureTransportEnabled(bool enable)
        {
        }

        public static void SetSessionContinueSeconds(int seconds)
        {
        }

        public static void SetUserId(string userId)
        {
        }

        public static void SetVersion(string versionName)
        {
        }

        /// <summary>
        /// The key is neither checked nor stored, so other methods behave the same before or after
        /// this call.
        /// </summary>
        public static void StartSession(string apiKey)
        {
        }
    }
}
