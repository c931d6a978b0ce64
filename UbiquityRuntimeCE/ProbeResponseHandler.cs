internal delegate void ProbeResponseHandler(ProbeResult entry, bool success);
