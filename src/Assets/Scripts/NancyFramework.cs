/*
 * Unity component that runs a self-hosted Nancy server on localhost port 1234 from Start until the
 * component is destroyed.
 */
using Nancy;
using Nancy.Hosting.Self;
using System;
using UnityEngine;

public class NancyFramework : MonoBehaviour
{

    NancyHost m_nancyHost;

    public NancyFramework()
    {
    }

    // Use this for initialization
    void Start()
    {
        m_nancyHost = new NancyHost(

            new Uri("http://localhost:1234"));
        m_nancyHost.Start();
    }


    void OnDestroy()
    {
        m_nancyHost.Stop();
    }

}
